using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the game intro movie.
/// After it's done goes to the login scene.
/// </summary>
public class MovieScript : MonoBehaviour {

    public RawImage StandaloneMovie;
    Coroutine waitCoroutine;

    void Start() {
        // On handheld devices this blocks until the movie ends or input cancels it, so Login loads
        // afterwards.
        Handheld.PlayFullScreenMovie("intro-new.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        SceneManager.LoadScene("Login");
    }
}
