/// <summary>
/// When a collider tagged m_RequiredTag enters this trigger, a fresh copy of the prefab appears at
/// the anchor with no rotation, and every entry makes another copy.
/// </summary>
public class InstantiateObject : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject m_PrefabToInstantiate;
    public UnityEngine.GameObject m_InstaniatePosition;
    public string m_RequiredTag = "Key";

    private void OnTriggerEnter(UnityEngine.Collider other)
    {
        if (other.CompareTag(this.m_RequiredTag))
        {
            UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.m_PrefabToInstantiate, this.m_InstaniatePosition.transform.position, UnityEngine.Quaternion.identity);
        }
    }
}
