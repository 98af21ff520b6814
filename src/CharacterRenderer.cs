/*
 * Gives every part of a character the same sorting layer and consecutive sorting orders, counted
 * around a root part. This is applied at Start and again every frame in edit mode. It can also
 * swap the head part's texture and later restore the first texture it replaced.
 */
using UnityEngine;

namespace Clock {
[ExecuteInEditMode]
[AddComponentMenu("Scripts/Object/Character Renderer")]
// 管理角色渲染，整体上调整角色的渲染层级
public class CharacterRenderer : MonoBehaviour {
	// 排序层名称
	public string sortingLayerName = "Default";

	// 排序层级
	public int sortingOrder;

	// 角色部件
	public CharacterPartRenderer[] partList;

	// 划分的根索引，该索引处的排序层对应排序层级
	public int rootIndex;

	// 角色头部索引
	public int headIndex = -1;

	// 记录变化的灰度值
	private float _GrayIntensity;

	// 灰度值
	public float grayIntensity;

	// 头部原贴图
	private Texture originFace;

	void OnEnable() {
		// Parts are collected only when the list is null, so a list set in the inspector is kept.
		if (partList == null) {
			ReloadCharacterPart ();
		}
	}

	// Use this for initialization
	void Start () {
		ApplyChanges ();
	}
	
	// Update is called once per frame
	void Update () {
		if (Helper.isInEditMode) {
			ApplyChanges ();
		}
	}

	// 应用角色渲染设定
	public void ApplyChanges() {
		for (int i = 0; i < partList.Length; i++) {
			Renderer renderer = partList [i].GetComponent<Renderer> ();

			// 同一排序层
			renderer.sortingLayerName = sortingLayerName;

			// 每一个层级差 1
			renderer.sortingOrder = sortingOrder + i - rootIndex;
		}

	}

	private void ReloadCharacterPart() {
		// Parts come in hierarchy order, and the root is reset to the first part.
		partList = this.GetComponentsInChildren<CharacterPartRenderer> ();
		rootIndex = 0;
	}

	// 替换头部贴图
	public void ChangeFace(Texture faceTexture) {
		// A headIndex of -1 turns face swapping off.
		if (headIndex == -1)
			return;

		// 记录头部原贴图
		if (originFace == null) {
			// The original is captured only once, so several swaps in a row still revert to the
			// first texture.
			originFace = partList [headIndex].sprite;
		}

		partList [headIndex].sprite = faceTexture;
	}

	// 还原头部贴图
	public void RevertChangeFace() {
		if (headIndex == -1)
			return;

		// 记录头部原贴图
		if (originFace == null) {
			originFace = partList [headIndex].sprite;
		}
		
		partList [headIndex].sprite = originFace;
	}
}
}
