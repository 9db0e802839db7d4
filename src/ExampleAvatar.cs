/*
 * Moves and turns a player's avatar from a 2D move input on each frame while the game is unpaused.
 * The stick is mapped into the player's view on the flat XZ plane, smoothed, and scaled by
 * m_MaxSpeed. The result moves the transform, and the facing is passed to the camera focus.
 */
using UnityEngine;

using Discord;

public class ExampleAvatar : PlayerSpecificMonoBehaviour
{
    private InputMap m_Input;
    private InputAxis2D m_MoveInput;

	private CameraFocus m_Focus;
    private SmoothDirection m_Forward = new SmoothDirection(15.0f);
    private SmoothPosition m_Move = new SmoothPosition(15.0f);

    public float m_MaxSpeed = 10.0f;

    void Start()
    {
        ConnectReference(ref m_Input);
		ConnectReference(ref m_Focus);

        m_MoveInput = m_Input.GetInput<InputAxis2D>("Move");
    }

    void Update()
    {
        if (!PauseManager.IsGamePaused)
        {
            m_Focus.m_primary = true;

            // The input becomes a world direction relative to the player's view. It is then capped
            // at length 1, so diagonal moves are no faster than straight ones.
            Vector3 move = m_Input.Player.GetView().MapInputIntoXZViewFlat((Vector2)m_MoveInput, VectorUtils.up3);
            VectorUtils.LimitLength(ref move, 1.0f);

            // Game code
            if(move.magnitude > 0.1f)
            { 
                // Only inputs longer than 0.1 change the facing. Below that, the target movement
                // is zero and the facing keeps its last direction.
                m_Forward.Value = move.normalized;
                m_Move.Value = move;
            }
            else
            {
                m_Move.Value = VectorUtils.zero3;
            }
            m_Move.Update(Time.deltaTime);
            m_Forward.Update(Time.deltaTime);
            
            // Smoothed movement times speed times frame time. For example, full stick at 10 units
            // per second over a 0.02 s frame moves 0.2 units.
            transform.transform.position += (m_Move.Value * m_MaxSpeed * Time.deltaTime);
            transform.rotation = Quaternion.LookRotation(m_Forward.Value);

            m_Focus.m_forward = m_Forward.Value;
        }
    }
}
