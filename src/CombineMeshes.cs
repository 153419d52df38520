using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class CombineMeshes : MonoBehaviour {
	[SerializeField]
	private bool hasCollider = true;

	[ContextMenu("Combine")]
	void Combine() {
		// Children are shifted by the parent's position and turned by its rotation before the parent
		// is reset, so they keep their place in the world.
		foreach(Transform t in transform) {
			t.position += transform.position;
			t.localPosition = transform.rotation * t.localPosition;
			t.localRotation = transform.rotation * t.localRotation;
		}
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;

		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
		// Sized one below the filter count because this object's own filter is included in the
		// search and skipped, combined mesh and all; entries whose sharedMesh is null are skipped
		// too, and the list is cut to the entries filled.
		CombineInstance[] combine = new CombineInstance[meshFilters.Length-1];
		
		int m = 0;
		for (int i = 0; i < meshFilters.Length; i++) {
			if (meshFilters[i].sharedMesh == null || meshFilters[i].gameObject == gameObject)
				continue;
			
			combine[m].mesh = meshFilters[i].sharedMesh;
			combine[m++].transform = meshFilters [i].transform.localToWorldMatrix;
			meshFilters[i].GetComponent<Renderer>().enabled = false;
		}
		System.Array.Resize(ref combine, m);
		
		GetComponent<MeshFilter>().mesh = new Mesh();
		
		GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
		// The material is taken from the second filter found, so at least two filters are
		// required.
		GetComponent<Renderer>().material = meshFilters[1].GetComponent<Renderer>().sharedMaterial;

		if (hasCollider) {
			// Each run adds another MeshCollider.
			MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
			meshCollider.sharedMesh = GetComponent<MeshFilter>().mesh;
		}
	}

	[ContextMenu("Save")]
	void SaveAsset() {
#if UNITY_EDITOR
		UnityEditor.AssetDatabase.CreateAsset(GetComponent<MeshFilter>().sharedMesh, "Assets/" + name + ".asset");
		UnityEditor.AssetDatabase.SaveAssets();
#endif
	}
	
	[ContextMenu("Combine and Save")]
	void CombineAndSave() {
		foreach(Transform t in transform) {
			t.position += transform.position;
			t.localPosition = transform.rotation * t.localPosition;
			t.localRotation = transform.rotation * t.localRotation;
		}
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
		CombineInstance[] combine = new CombineInstance[meshFilters.Length-1];
		
		int m = 0;
		for (int i = 0; i < meshFilters.Length; i++) {
			if (meshFilters[i].sharedMesh == null || meshFilters[i].gameObject == gameObject)
				continue;
			
			combine[m].mesh = meshFilters[i].sharedMesh;
			combine[m++].transform = meshFilters [i].transform.localToWorldMatrix;
			meshFilters[i].GetComponent<Renderer>().enabled = false;
		}
		System.Array.Resize(ref combine, m);
		
		GetComponent<MeshFilter>().mesh = new Mesh();
		
		GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
		GetComponent<Renderer>().material = meshFilters[1].GetComponent<Renderer>().sharedMaterial;

		if (hasCollider) {
			MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
			meshCollider.sharedMesh = GetComponent<MeshFilter>().mesh;
		}
		SaveAsset();
	}
}
