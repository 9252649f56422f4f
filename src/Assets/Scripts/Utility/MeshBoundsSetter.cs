/*
 * On Start, assigns each configured Bounds to its MeshFilter's mesh, replacing the bounds Unity
 * computed from the vertices.
 */
using UnityEngine;

public class MeshBoundsSetter : MonoBehaviour {

	[System.Serializable]
	public class Setting
	{
		public MeshFilter   m_MeshFilter;
		public Bounds       m_Bounds;
	}
	public Setting[] m_SettingList;

	// Use this for initialization
	void Start ()
	{
		foreach (Setting s in m_SettingList)
		{
			s.m_MeshFilter.mesh.bounds = s.m_Bounds;
		}
	}
}
