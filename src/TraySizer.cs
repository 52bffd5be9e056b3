/*
 * Stretches a tray mesh to traySize, measured against the mesh's starting 4x1x4 shape, then moves
 * four wall transforms and the static X/Z limits to the new edges. On its first call, BuildMesh
 * runs Init, which caches the original vertices and UVs and sorts UV indices into groups. Every
 * later resize is computed from those cached originals, so changes never compound.
 */
using System.Collections.Generic;
using UnityEngine;

public class TraySizer : MonoBehaviour
{
	private static TraySizer _instance;
	private Mesh mesh;
	private Vector3[] verts;
	private Vector2[] uvs;
	private List<int> uv_scaleFull = new List<int>();
	private List<int> uv_scaleWidth = new List<int>();
	private List<int> uv_scaleDepth = new List<int>();
	private Vector3[] initVerts;
	private Vector2[] initUvs;
	public Vector3 traySize = new Vector3(6, 1, 4);
	private Vector3 initTraySize = new Vector3(4, 1, 4);
	private Vector3 lastTraySize;
	public float trayTextureScale = 1;

	public static bool customSize = false;
	public static float customWidth = 6;
	public static float customDepth = 4;

	public Transform wallLeft;
	public Transform wallRight;
	public Transform wallFar;
	public Transform wallNear;

	public static float minX = -3;
	public static float maxX = 3;
	public static float minZ = -1.96f;
	public static float maxZ = 2f;

	public static float minY = -0.5f;
	public static float maxY = 10f;
	
	private bool initialisedStuff = false;

	public static void ToggledCustomSized()
	{
		// Landscape screens (width at least height) get 6 wide by 4 deep, portrait gets 4 by 6.
		if (!customSize) { if (Screen.width >= Screen.height) instance.traySize = new Vector3(6, 1, 4); else instance.traySize = new Vector3(4, 1, 6); } else instance.traySize = new Vector3(customWidth, 1, customDepth);
		instance.BuildMesh();		
	}

	public static TraySizer instance
	{
		get
		{
			if (_instance == null)
			{
				// Found in the scene on first access, then cached.
				_instance = FindObjectOfType<TraySizer>().GetComponent<TraySizer>();
			}
			return (_instance);
		}
		set { _instance = value; }
	}
	
	void Init()
	{		
		mesh = GetComponent<MeshFilter>().mesh;
		initVerts = mesh.vertices; initUvs = mesh.uv; uvs = mesh.uv; verts = mesh.vertices;		
		for (int u = 0; u < uvs.Length; u++)
		{
			// Vertices are sorted once by their starting UV: x above 1 scales with depth, y below
			// 0 with width, other x above 0 with both; the rest (x at or below 0, y at
			// or above 0) are never rescaled.
			if (uvs[u].x > 1) uv_scaleDepth.Add(u); else if (uvs[u].y < 0) uv_scaleWidth.Add(u); else if (uvs[u].x > 0) uv_scaleFull.Add(u);
		}		
		initialisedStuff = true;
	}

	public void BuildMesh()
	{
		// lastTraySize starts at zero, so the first call always builds unless traySize is zero.
		if (lastTraySize == traySize) return;
		if (!initialisedStuff) Init();
		
		float w = traySize.x * 0.5f;
		float d = traySize.z * 0.5f;
		
		// Half-size growth over the 4x4 mesh: for 6x4, w is 3, shift_x is 1 and shift_z is 0.
		float shift_x = w - (initTraySize.x * 0.5f);
		float shift_z = d - (initTraySize.z * 0.5f);

		for (int i = 0; i < verts.Length; i++)
		{
			// The mesh's local y follows tray width and x follows depth; each side moves outward
			// by the shift, while vertices at exactly 0 stay put.
			if (initVerts[i].y > 0) verts[i].y = initVerts[i].y + shift_x;
			if (initVerts[i].y < 0) verts[i].y = initVerts[i].y - shift_x;
			if (initVerts[i].x > 0) verts[i].x = initVerts[i].x + shift_z;
			if (initVerts[i].x < 0) verts[i].x = initVerts[i].x - shift_z;
		}
		for (int u = 0; u < uv_scaleFull.Count; u++)
		{
			// Recentred on 0.5 and scaled by the size ratio, so width 6 gives ratio 1.5 and a
			// starting y of 1 becomes 0.75.
			uvs[uv_scaleFull[u]].y = (initUvs[uv_scaleFull[u]].y - 0.5f) * (traySize.x / initTraySize.x);
			uvs[uv_scaleFull[u]].x = (initUvs[uv_scaleFull[u]].x - 0.5f) * (traySize.z / initTraySize.z);
		}
		for (int u = 0; u < uv_scaleWidth.Count; u++)
		{
			uvs[uv_scaleWidth[u]].y = (initUvs[uv_scaleWidth[u]].y + 0.5f) * (traySize.x / initTraySize.x);
		}
		for (int u = 0; u < uv_scaleDepth.Count; u++)
		{
			uvs[uv_scaleDepth[u]].x = (initUvs[uv_scaleDepth[u]].x - 1.5f) * (traySize.z / initTraySize.z);
		}
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.RecalculateTangents();
		mesh.RecalculateBounds();
		lastTraySize = traySize;

		wallLeft.transform.position = new Vector3(-w, 2, 0);
		wallRight.transform.position = new Vector3(w, 2, 0);
		wallFar.transform.position = new Vector3(0, 2, d);
		// The near wall sits 0.04 inside the edge.
		wallNear.transform.position = new Vector3(0, 2, -d + 0.04f);

		// Limits are inset 0.04 from each edge; for 6x4 that gives ±2.96 on X and ±1.96 on Z.
		minX = -w + 0.04f;
		maxX = w - 0.04f;
		minZ = -d + 0.04f;
		maxZ = d - 0.04f;
	}
}
