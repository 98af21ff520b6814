using UnityEngine;

namespace Clock {
[AddComponentMenu("Clock/Environment/Wind")]
// 风元素
public class WindEnvironment : MonoBehaviour {
	public float windAngle;		// 风吹动 Liquefy 物体的方向
	public Texture2D blowTex;	// 风吹动 Liquefy 物体的扰动影响纹理
	public float windSpeed = 1f;		// 风速
	[Range(0f, 1f)]
	public float windStrength = 1f;		// 风强度

	public float windScale { get; set; }

	// Use this for initialization
	void Awake () {
		windScale = 1f;
	}

	void Start() {

	}
	
	// Update is called once per frame
	void Update () {
		// 扫描场景中的 SceneObject
		SceneObject[] objList = GameObject.FindObjectsOfType<SceneObject> ();
		foreach (var obj in objList) {
			// LiquefySquare 存在且允许使用液化效果
			if (obj.useLiquefy) {
				// 更新当前时间间隔对于贴图偏移量
				if (Time.time != 0) {
					// The offset advances by windSpeed units per second along windAngle. windAngle
					// is used directly as radians.
					float speedToElapsedTime = windSpeed * Time.deltaTime;
					float dirRadian = windAngle;
					Vector4 blowTexCoverOffset = obj.blowTexParam;

					// 在原位移量的基础上有新的增量
					Vector4 theChanged = new Vector4 (Mathf.Cos (dirRadian), Mathf.Sin (dirRadian), 0f, 0f);

					blowTexCoverOffset += theChanged * speedToElapsedTime * windScale;

					// 资源设置混合比例为常量
					blowTexCoverOffset.z = windStrength;

					// 目标 Liquefy 设置 Liquefy 参数
					obj.blowTex = blowTex;	// 扰动贴图
					obj.blowDirection = theChanged;	// 影响方向
					obj.blowTexParam = blowTexCoverOffset;	// 偏移方向
					// 通知目标 Liquefy 刷新贴图参数
					obj.SendMessage("UpdateTexture", false);
				} else {
					// 应该为目标 LiquefySquare 进行初始化
					obj.blowTexParam = (Vector2)(obj.transform.position - this.transform.position);
				}
			}
		}
	}
}
}
