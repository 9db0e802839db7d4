/*
 * Keeps a set of avatar flags and notifies handlers on change; Enable, Disable and Set all go
 * through InternalSet, which calls handlers only when the value actually differs.
 */
using System;
using UnityEngine;

[Serializable]
public class AvatarState
{
    public delegate void StateChangeDelegate( AvatarState newState );

	private StateChangeDelegate OnStateChange;

	private AvatarStateFlag m_State;

	public AvatarState() {}

	public void AddStateChangeHandler( StateChangeDelegate call )
	{
		// Removing first stops a handler from being added twice, so each is called once per
		// change.
		OnStateChange -= call;
		OnStateChange += call;
	}

	public void RemoveStateChangeHandler( StateChangeDelegate call )
	{
		OnStateChange -= call;
	}

	public void Enable ( AvatarStateFlag toEnable )
	{
		InternalSet( m_State | toEnable );
	}

	public void Disable ( AvatarStateFlag toDisable )
	{
		InternalSet( m_State & ~toDisable );
	}

	public void Set( AvatarStateFlag toModify, bool enabled )
	{
		if( enabled )
			Enable( toModify );
		else
			Disable( toModify );
	}

	/// <summary>
	/// With A set and A|B asked, Check returns true while CheckAll returns false.
	/// </summary>
	public bool Check( AvatarStateFlag toCheck )
	{
		return ( m_State & toCheck ) != 0; // !=0 or ==toCheck, let's not assume that they will be single state check only
	}

	public bool CheckAll( AvatarStateFlag toCheck )
	{
		return ( m_State & toCheck ) == toCheck;
	}

	private void InternalSet( AvatarStateFlag newState )
	{
		if( m_State != newState )
		{
			m_State = newState;
			if( OnStateChange != null )
				OnStateChange( this );
		}
	}
}
