/*
 * Loads the loading scene whenever a scene starts without a Bootstrap instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EnsureBootstrapper : MonoBehaviour
{
    private void Start()
    {
        if (!Bootstrap.Exists)
        {
            SceneManager.LoadScene("loading");
        }
    }

    private void CancelError()
    {
    }
}
