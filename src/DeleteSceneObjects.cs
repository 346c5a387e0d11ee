using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sits beside Bootstrap on the loading object, which it keeps alive across scene changes
/// together with the objects on its keep list. On each scene change the objects under it that are
/// not on the list are destroyed, as the rest of the old scene is.
/// </summary>
public class DeleteSceneObjects : MonoBehaviour
{
	[SerializeField] private List<GameObject> m_keepList = new List<GameObject>();

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		SceneManager.activeSceneChanged += OnSceneChanged;
	}

	void OnDestroy()
	{
		SceneManager.activeSceneChanged -= OnSceneChanged;
	}

	/// <summary>
	/// A root object is kept as it is; one under this object is kept while this object lives.
	/// </summary>
	public void AddToKeepList(GameObject obj)
	{
		m_keepList.Add(obj);
		DontDestroyOnLoad(obj);
	}

	private void OnSceneChanged(Scene oldScene, Scene newScene)
	{
		m_keepList.RemoveAll(obj => obj == null);
		foreach (Transform child in transform)
		{
			if (!m_keepList.Contains(child.gameObject))
				Destroy(child.gameObject);
		}
	}
}
