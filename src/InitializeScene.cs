/*
 * Loads the scene at build index 1 on the first frame update, replacing the current one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitializeScene : MonoBehaviour
{
    void Awake()
    {
        
    }

    void Update()
    {
        SceneManager.LoadScene(1, LoadSceneMode.Single); // load next scene
    }
}
