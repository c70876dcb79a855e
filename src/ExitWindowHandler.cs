using UnityEngine;

public class ExitWindowHandler : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Escape only closes the confirmation dialog. It never quits the game.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            DisableConfirmationWindow();
        }
    }

    public GameObject confirmationWindowGO;

    public void EnableConfirmationWindow()
    {
        confirmationWindowGO.SetActive(true);
    }

    public void DisableConfirmationWindow()
    {
        confirmationWindowGO.SetActive(false);
    }

    /// <summary>
    /// Application.Quit has no effect inside the Unity editor.
    /// </summary>
    public void ExitGame()
    {
        Application.Quit();
    }
}
