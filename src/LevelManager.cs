/*
 * Switches between the menu and game scenes, each load asking MusicManager to fade to that scene's
 * song over two seconds; Exit quits.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    private static LevelManager _instance;

    public void Exit()
    {
        Application.Quit();
    }

    public void StartGame()
    {
        SceneManager.LoadScene("GameScene");
        MusicManager.PlaySong("Day", 2.0f);
    }

    public void StartMenu()
    {
        SceneManager.LoadScene("Menu");
        MusicManager.PlaySong("Title", 2.0f);
    }
}
