using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform)), AddComponentMenu("Layout/Partial Aspect Ratio Fitter", 143)]
[ExecuteInEditMode]
public class UILimitedAspect : UIBehaviour, ILayoutSelfController, ILayoutController
{
	[NonSerialized]
	private RectTransform m_Rect;
	
	[SerializeField]
	private float m_MinAspectRatio = 1f;
	
	[SerializeField]
	private float m_MaxAspectRatio = 1f;
	
	private DrivenRectTransformTracker m_Tracker;
	
	public float minAspectRatio
	{
		get
		{
			return this.m_MinAspectRatio;
		}
		set
		{
			this.m_MinAspectRatio = value;
			this.SetDirty();
		}
	}

	public float maxAspectRatio
	{
		get
		{
			return this.m_MaxAspectRatio;
		}
		set
		{
			this.m_MaxAspectRatio = value;
			this.SetDirty();
		}
	}
	
	private RectTransform rectTransform
	{
		get
		{
			if (this.m_Rect == null)
			{
				this.m_Rect = base.GetComponent<RectTransform>();
			}
			return this.m_Rect;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		this.SetDirty();
	}
	
	protected override void OnDisable()
	{
		this.m_Tracker.Clear();


		LayoutRebuilder.MarkLayoutForRebuild(this.rectTransform);
		base.OnDisable();
	}
	#if UNITY_EDITOR
	protected override void OnValidate()
	{
		this.SetDirty();
	}
	#endif
	
	protected override void OnRectTransformDimensionsChange()
	{
		this.UpdateRect();
	}
	
	private void UpdateRect()
	{
		if (!this.IsActive())
		{
			return;
		}
		this.m_Tracker.Clear();
		this.m_Tracker.Add(this, this.rectTransform, DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta | DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.AnchorMinY | DrivenTransformProperties.AnchorMaxY);
		this.rectTransform.anchorMin = Vector2.zero;
		this.rectTransform.anchorMax = Vector2.one;
		this.rectTransform.anchoredPosition = Vector2.zero;
		Vector2 sizeDelta = Vector2.zero;
		Vector2 parentSize = this.GetParentSize();
		float parentAspectRatio = parentSize.x/parentSize.y;
		float usedAspectRatio = Mathf.Clamp (parentAspectRatio,m_MinAspectRatio,m_MaxAspectRatio);
		if (!(parentSize.y * usedAspectRatio < parentSize.x))
		{
			sizeDelta.y = this.GetSizeDeltaToProduceSize(parentSize.x / usedAspectRatio, 1);
		}else{
			sizeDelta.x = this.GetSizeDeltaToProduceSize(parentSize.y * usedAspectRatio, 0);
		}
		this.rectTransform.sizeDelta = sizeDelta;
	}
	
	private float GetSizeDeltaToProduceSize(float size, int axis)
	{
		return size - this.GetParentSize()[axis] * (this.rectTransform.anchorMax[axis] - this.rectTransform.anchorMin[axis]);
	}
	
	private Vector2 GetParentSize()
	{
		RectTransform parent = this.rectTransform.parent as RectTransform;
		if (!parent)
		{
			return Vector2.zero;
		}
		return parent.rect.size;
	}
	
	public virtual void SetLayoutHorizontal()
	{
	}
	
	public virtual void SetLayoutVertical()
	{
	}
	
	protected void SetDirty()
	{
		if (!this.IsActive())
		{
			return;
		}
		this.UpdateRect();
	}
}
