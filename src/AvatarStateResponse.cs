using UnityEngine;

/// <summary>
/// A common base class for something that handles an avatar state change.
/// </summary>
public class AvatarStateResponse : MonoBehaviour
{

    //-----------------------------------------------------------------------------
    // Methods
    //-----------------------------------------------------------------------------

    public virtual void OnStateChange(Avatar avatar)
    {

    }

    //-----------------------------------------------------------------------------
    // Interface
    //-----------------------------------------------------------------------------

    public virtual bool CanDisable()
    {
        return true;
    }
}
