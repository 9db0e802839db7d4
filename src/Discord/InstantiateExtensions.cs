/*
 * Instantiates prefabs straight into a target parent transform while keeping them inactive during
 * creation. The clone is built under a hidden, inactive helper object and moved to the target
 * parent before anything can activate it. It then takes the source's active state, so enable
 * callbacks run only after it sits under its final parent.
 */
using UnityEngine;

namespace Discord
{
  public static class InstantiateExtensions
  {
    public static GameObject Instantiate(string folder, GameObject obj, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
      // GameObject.Find matches by name and returns only active objects. When nothing is found,
      // null is returned and nothing is created.
      GameObject parent = GameObject.Find(folder);
      if(parent != null)
      {
        return Instantiate(parent.transform, obj, position, rotation);
      }

      return null;
    }

    public static GameObject Instantiate(this Transform folder, GameObject obj, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
      GameObject newObj = InstantiateDisabled(folder, obj, position, rotation);
      // Enabling happens only after the clone is already under the folder, so its enable callbacks
      // run there.
      newObj.SetActive(obj.activeSelf);
      return newObj;
    }

    static GameObject s_DisabledParent = null;
    private static Transform GetDisabledParent()
    {
      // The helper is created lazily and made again if it has been destroyed. HideAndDontSave
      // keeps it out of the hierarchy and out of saved scenes.
      if (s_DisabledParent == null)
      {
        s_DisabledParent = new GameObject();
        s_DisabledParent.name = "DisabledParentHelper";
        s_DisabledParent.hideFlags = HideFlags.HideAndDontSave;
        s_DisabledParent.SetActive(false);
      }
      return s_DisabledParent.transform;
    }

    public static GameObject InstantiateDisabled(this Transform folder, GameObject obj, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
      // Because the parent is inactive, the clone is created without being activated, whatever the
      // source's active state.
      GameObject newObj = Object.Instantiate(obj, position, rotation, GetDisabledParent());
      newObj.SetActive(false);
      newObj.transform.SetParent(folder);
      // The name is copied back because Unity adds "(Clone)" to instantiated objects.
      newObj.name = obj.name;
      return newObj;
    }

    public static GameObject InstantiateNested(this Transform folder, GameObject obj, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
      GameObject newObj = InstantiateExtensions.Instantiate(folder, obj, position, rotation);
      NestedPrefabBase.BuildNestedState(newObj);
      return newObj;
    }
  }
}
