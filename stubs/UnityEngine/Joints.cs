// Stand-in for the Unity engine: joints keep their settings; they do not constrain bodies.
namespace UnityEngine
{
	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

	public struct SoftJointLimit
	{
		public float limit { get; set; }
		public float bounciness { get; set; }
	}

	/// <summary>
	/// Adding a joint here never adds a Rigidbody, while Unity's joints require one and add it with
	/// the joint.
	/// </summary>
	public class Joint : Component
	{
		[SerializeField] Vector3 m_Anchor;
		[SerializeField] Vector3 m_ConnectedAnchor;
		[SerializeField] bool m_AutoConfigureConnectedAnchor = true;
		[SerializeField] Vector3 m_Axis = new Vector3(1f, 0f, 0f);

		public Vector3 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
		public Vector3 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }
		/// <summary>
		/// This flag is only stored here; in Unity, while it is true, connectedAnchor is recomputed
		/// from the anchor.
		/// </summary>
		public bool autoConfigureConnectedAnchor { get { return m_AutoConfigureConnectedAnchor; } set { m_AutoConfigureConnectedAnchor = value; } }
		public Vector3 axis { get { return m_Axis; } set { m_Axis = value; } }
	}

	public class FixedJoint : Joint
	{
	}

	public class ConfigurableJoint : Joint
	{
		[SerializeField] Vector3 m_SecondaryAxis = new Vector3(0f, 1f, 0f);
		[SerializeField] ConfigurableJointMotion m_XMotion = ConfigurableJointMotion.Free;
		[SerializeField] ConfigurableJointMotion m_YMotion = ConfigurableJointMotion.Free;
		[SerializeField] ConfigurableJointMotion m_ZMotion = ConfigurableJointMotion.Free;
		[SerializeField] ConfigurableJointMotion m_AngularXMotion = ConfigurableJointMotion.Free;
		[SerializeField] ConfigurableJointMotion m_AngularYMotion = ConfigurableJointMotion.Free;
		[SerializeField] ConfigurableJointMotion m_AngularZMotion = ConfigurableJointMotion.Free;
		[SerializeField] SoftJointLimit m_LinearLimit;
		[SerializeField] SoftJointLimit m_LowAngularXLimit;
		[SerializeField] SoftJointLimit m_HighAngularXLimit;

		public Vector3 secondaryAxis { get { return m_SecondaryAxis; } set { m_SecondaryAxis = value; } }
		public ConfigurableJointMotion xMotion { get { return m_XMotion; } set { m_XMotion = value; } }
		public ConfigurableJointMotion yMotion { get { return m_YMotion; } set { m_YMotion = value; } }
		public ConfigurableJointMotion zMotion { get { return m_ZMotion; } set { m_ZMotion = value; } }
		public ConfigurableJointMotion angularXMotion { get { return m_AngularXMotion; } set { m_AngularXMotion = value; } }
		public ConfigurableJointMotion angularYMotion { get { return m_AngularYMotion; } set { m_AngularYMotion = value; } }
		public ConfigurableJointMotion angularZMotion { get { return m_AngularZMotion; } set { m_AngularZMotion = value; } }
		public SoftJointLimit linearLimit { get { return m_LinearLimit; } set { m_LinearLimit = value; } }
		public SoftJointLimit lowAngularXLimit { get { return m_LowAngularXLimit; } set { m_LowAngularXLimit = value; } }
		public SoftJointLimit highAngularXLimit { get { return m_HighAngularXLimit; } set { m_HighAngularXLimit = value; } }
	}
}
