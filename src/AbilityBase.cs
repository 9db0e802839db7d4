/*
 * Base class for avatar abilities. On Start it finds the parent Avatar, connects the InputMap and
 * looks up its trigger button, then registers with the nearest parent AbilityController, which
 * calls UpdateAbility every frame with the trigger state. After boot, enabling registers again and
 * disabling unregisters.
 */
using UnityEngine;
using Discord;

public class AbilityBase : PlayerSpecificMonoBehaviour
{
	protected Avatar m_Avatar;
    private AbilityController m_RegisteredController;
    private InputMap m_Input;
    

    // The name of the input button is the name of the type.
    public InputButton TriggerButton { get { return m_TriggerButton; } }
    /// <summary>
    /// Stays null when no InputMap connects; the controller then treats the ability as never
    /// triggered.
    /// </summary>
    private InputButton m_TriggerButton;

    private MusicSyncMonoBehaviour m_MusicSyncComponent;
    protected MusicSyncMonoBehaviour MusicSyncComponent
    {
        get
        {
            if (!m_MusicSyncComponent)
            {
                // Fetched or added on first access and cached, so subclasses can use it from Start
                // onward.
                m_MusicSyncComponent = CheckForOrAddComponent<MusicSyncMonoBehaviour>(gameObject);
            }
            return m_MusicSyncComponent;
        }
    }

	// Use this for initialization
	protected void Start ()
	{
        m_Avatar = GetComponentInParent<Avatar>();
        ConnectReference<InputMap>(ref m_Input);
        if (m_Input != null)
        {
            // Looked up by the concrete subclass name, so a Jump component reads the button named
            // "Jump".
            m_TriggerButton = m_Input.GetInput<InputButton>(this.GetType().Name);
        }
        Register();
    }

    protected void OnEnable()
    {
        // Enabling before boot conflicts with the initial setup order of objects.
        if (BootLoader.Booted)
        {
            m_Avatar = GetComponentInParent<Avatar>();
            Register();
        }
    }

    protected void OnDisable()
    {
        if (m_RegisteredController != null)
        {
            m_RegisteredController.RemoveAbility(this);
            m_RegisteredController = null;
        }
    }
    /// <summary>
    /// Registers at most once while a controller is held, so Start and OnEnable both calling it
    /// adds no duplicate; with no AbilityController among the parents the field stays null and a
    /// later call tries again.
    /// </summary>
    private void Register()
    {
        if (m_RegisteredController == null)
        {
            m_RegisteredController = GetComponentInParent<AbilityController>();
            if (m_RegisteredController != null)
            {
                m_RegisteredController.AddAbility(this);
            }
        }
    }

    public virtual void UpdateAbility(bool triggered)
    {
        
    }
}
