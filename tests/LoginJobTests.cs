/*
 * Drives the game's login flows end to end: each test starts a GameRun, sends it text commands
 * through Run ("call", "set", "wait", "show"), and checks the routes the Server recorded, the
 * variables of those requests and the screen text that "show" returns. Reading Requests.Count
 * first and passing it to Routes(seen) limits a check to the requests sent after that point, and
 * Last(route) fetches the latest request to a route. Several tests first reach the Village and
 * then use LogOut to get back to the Login forms. Server.SetReply overrides the reply of one route
 * for the rest of the run.
 */
using System;
using System.Linq;
using GameServerStandIn;
using Host;
using UnityEngine;
using Xunit;

public class LoginJobTests
{
    /// <summary>
    /// Semicolon-separated key=value fields that the Facebook test places in an environment
    /// variable; its id, email and token come back as the uid, email and token variables of
    /// api/facebook_login.json.
    /// </summary>
    const string FacebookAccount = "id=555;name=Aldric Stone;email=aldric@example.com;token=fb-555";

    // From the village to the Login scene's forms, as the options' log-out does.
    static void LogOut(GameRun run)
    {
        // The wait follows the call so the scene change has finished before the caller sets fields
        // on the Login scene.
        run.Run("call GuiManager.Logout", "wait");
    }

    [Fact]
    public void FirstStartAsGuestShowsTheVillage()
    {
        using (GameRun run = GameRun.Start())
        {
            // With no saved credentials the first start signs up through api/guest.json. The first
            // five routes fix the order: the login-form translations, the guest route, language,
            // startup, then guilds/21.json.
            Assert.Equal(new[] { "translations/get_login_form_translations.json", "api/guest.json", "language.json", "api/startup.json", "guilds/21.json" }, run.Routes().Take(5));
            Assert.Contains("scene: Village\n", run.Run("show"));
        }
    }

    [Fact]
    public void SecondStartLogsInWithTheSavedCredentials()
    {
        using (GameRun run = GameRun.Start())
        {
            // Counts the requests of the first start, so Routes(seen) reports only those of the
            // second session.
            int seen = run.Server.Requests.Count;
            // A new Session over the same prefs file finds the credentials the guest start saved,
            // so api/login.json takes the place of api/guest.json.
            run.Game = Session.Start(run.Server.Url, run.PrefsFile);
            Assert.Equal(new[] { "translations/get_login_form_translations.json", "api/login.json", "language.json", "api/startup.json", "guilds/21.json" }, run.Routes(seen).Take(5));
            Request login = run.Last("api/login.json");
            // The saved guest email and password are posted as player[email] and player[password].
            Assert.Equal(("POST", "guest101@guest.local", "guest-101"), (login.Method, login.Variables["player[email]"], login.Variables["player[password]"]));
            // The header's wealth is printed with a thousands separator once startup has loaded.
            Assert.Contains("HeaderManager/Wealth: 1,200\n", run.Run("show HeaderManager"));
        }
    }

    [Fact]
    public void StoppedServerShowsConnectionLostAndOkGoesToLogin()
    {
        using (GameRun run = GameRun.Start())
        {
            // The options window is opened through GuiManager.OpenWindow with index 17, because
            // the next calls go to OptionsWindowScript.
            run.Run("call GuiManager.OpenWindow 17", "wait");
            run.Server.Stop();
            // The support click needs the stopped Server, so the error dialog opens over the
            // Village. The scene stays the same until OK is clicked.
            string screen = run.Run("call OptionsWindowScript.OnSupportClick", "wait", "show");
            Assert.Contains("scene: Village\n", screen);
            Assert.Contains("dialog: ErrorDialog: Connection lost | ", screen);
            Assert.Contains("scene: Login\n", run.Run("call ErrorDialog.OKClicked", "wait", "show"));
        }
    }

    [Fact]
    public void LogInWithEmailAndPasswordOrShowTheServersError()
    {
        using (GameRun run = GameRun.Start())
        {
            // Opening the login/register window from the options puts the email form over the
            // Village.
            run.Run("call GuiManager.OpenWindow 17", "wait", "call OptionsWindowScript.OpenLoginRegisterWindow true", "wait");
            int seen = run.Server.Requests.Count;
            run.Run("set LoginRegisterWindow.txtEmail aldric@example.com", "set LoginRegisterWindow.txtPassword s3cret", "call LoginRegisterWindow.OnLoginClick", "wait");
            // The window's log-in saves the credentials and restarts Login, which logs in with them.
            Assert.Equal(new[] { "api/login.json", "translations/get_login_form_translations.json", "api/login.json", "language.json" }, run.Routes(seen).Take(4));
            // The second api/login.json in the list is the restart's, and it sends the email typed
            // in the window.
            Assert.Equal("aldric@example.com", run.Last("api/login.json").Variables["player[email]"]);

            LogOut(run);
            seen = run.Server.Requests.Count;
            // This time the log-in comes from the Login scene's own form, so the routes go
            // straight on to language and startup with no second translations load.
            run.Run("set Login.txtEmail aldric@example.com", "set Login.txtPassword s3cret", "call Login.OnEnterClicked", "wait");
            Request login = run.Last("api/login.json");
            Assert.Equal(("POST", "s3cret"), (login.Method, login.Variables["player[password]"]));
            Assert.Equal(new[] { "api/login.json", "language.json", "api/startup.json", "guilds/21.json" }, run.Routes(seen).Take(4));
            Assert.Contains("HeaderManager/Wealth: 1,200\n", run.Run("show HeaderManager"));

            // A reply with an error: its text in the error dialog, and the player stays in Login.
            LogOut(run);
            // The override stays for the rest of the run, so the next log-in gets the error reply.
            run.Server.SetReply("api/login.json", "{\"error\":\"Wrong email or password\"}");
            string screen = run.Run("call Login.OnLoginBtnClick", "wait", "show");
            Assert.Contains("scene: Login\n", screen);
            Assert.Contains("dialog: ErrorDialog: Wrong email or password | ", screen);
        }
    }

    [Fact]
    public void RegisterGoesOnToTheVillage()
    {
        using (GameRun run = GameRun.Start())
        {
            LogOut(run);
            // SwapForms false comes before the register form's three fields are filled. The
            // password and the confirmation match, so the client checks pass.
            run.Run("call Login.SwapForms false", "set Login.txtEmailRegister new@example.com", "set Login.txtPasswordRegister pw1", "set Login.txtConfirmPasswordRegister pw1");
            run.Run("call Login.OnRegisterClicked", "wait");
            Request register = run.Last("api/register.json");
            Assert.Equal(("POST", "new@example.com", "pw1"), (register.Method, register.Variables["player[email]"], register.Variables["player[password]"]));
            Assert.Contains("HeaderManager/Wealth: 1,200\n", run.Run("show HeaderManager"));
            // A successful register saves the email under the login_email key of PlayerPrefs.
            Assert.Equal("new@example.com", PlayerPrefs.GetString("login_email"));
        }
    }

    [Fact]
    public void RegisterAndForgottenPasswordRefuseBadInputOnTheClient()
    {
        using (GameRun run = GameRun.Start())
        {
            LogOut(run);
            int seen = run.Server.Requests.Count;
            // Runs one input and expects its message in the fading text. It then waits 5 seconds
            // so the fade has gone before the next check looks for its own message.
            Action<string, string> refused = (input, text) =>
            {
                string screen = run.Run(input, "show");
                Assert.Contains("fading: " + text + "\n", screen);
                run.Run("wait 5");
            };
            run.Run("call Login.SwapForms false");
            refused("call Login.OnRegisterClicked", "Please enter your email.");
            run.Run("set Login.txtEmailRegister new@example.com");
            refused("call Login.OnRegisterClicked", "Please enter your password.");
            run.Run("set Login.txtPasswordRegister pw1");
            // OnEnterClicked reaches the same register checks while the register form is shown.
            refused("call Login.OnEnterClicked", "Please confirm your password.");
            run.Run("set Login.txtConfirmPasswordRegister pw2");
            refused("call Login.OnRegisterClicked", "The passwords do not match.");
            // The reset field is still empty, so the forgotten-password check fails on the missing
            // email before it looks at the format.
            refused("call Login.OnForgottenPasswordClick", "Please enter your email.");
            run.Run("set Login.resetPassInput aldric.example.com");
            // A value that is not a well-formed address is refused by the second check.
            refused("call Login.OnForgottenPasswordClick", "Please enter a valid email address.");
            // None of the refusals sent a request.
            Assert.Empty(run.Server.Requests.Skip(seen));
        }
    }

    [Fact]
    public void ForgottenPasswordShowsTheReplysMessage()
    {
        using (GameRun run = GameRun.Start())
        {
            LogOut(run);
            // A wait of 0.5 takes the snapshot while the reply's message is still fading.
            string screen = run.Run("set Login.resetPassInput aldric@example.com", "call Login.OnForgottenPasswordClick", "wait 0.5", "show");
            Assert.Equal("aldric@example.com", run.Last("players/forgotten/password.json").Variables["email"]);
            Assert.Contains("fading: A new password is on its way to your email.\n", screen);
        }
    }

    [Fact]
    public void FacebookLogInGoesToTheVillageOnlyWithTheAccount()
    {
        using (GameRun run = GameRun.Start())
        {
            Environment.SetEnvironmentVariable("FB_STANDIN_ACCOUNT", FacebookAccount);
            try
            {
                int seen = run.Server.Requests.Count;
                // Before signing in, the game asks whether to use the Facebook account's name.
                // Confirming posts players/user/change.json and then the Facebook log-in.
                Assert.Contains("dialog: ConfirmDialog: Use your Facebook name Aldric instead of Aldric?", run.Run("call FacebookLoginScript.FBLogin", "show"));
                run.Run("call ConfirmDialog.OKClicked", "wait");
                // As with the email log-in, the first Facebook log-in restarts Login, which logs
                // in through Facebook a second time before language and startup.
                Assert.Equal(new[] { "players/user/change.json", "api/facebook_login.json", "translations/get_login_form_translations.json", "api/facebook_login.json", "language.json", "api/startup.json" }, run.Routes(seen).Take(6));
                Request login = run.Last("api/facebook_login.json");
                Assert.Equal(("555", "aldric@example.com", "fb-555"), (login.Variables["uid"], login.Variables["email"], login.Variables["token"]));
                Assert.Contains("HeaderManager/Wealth: 1,200\n", run.Run("show HeaderManager"));
            }
            finally
            {
                // Cleared in finally, so a failed assert does not leave the account set for later
                // tests.
                Environment.SetEnvironmentVariable("FB_STANDIN_ACCOUNT", null);
            }

            // Without the setting's account the sign-in fails: the failure text, nothing sent.
            LogOut(run);
            int before = run.Server.Requests.Count;
            // With the variable cleared, Login.FBLogin fails on the client before any request is
            // sent.
            string screen = run.Run("call Login.FBLogin", "wait", "show");
            Assert.Contains("dialog: ErrorDialog: Facebook log-in failed. | ", screen);
            Assert.Equal(before, run.Server.Requests.Count);
        }
    }

    [Fact]
    public void IntroMovieAnimationsSceneAndChangedServer()
    {
        // Built with new GameRun() instead of GameRun.Start, so the Server is started here and the
        // Session starts from the Movie scene.
        using (GameRun run = new GameRun())
        {
            run.Server.Start(0);
            run.Game = Session.Start(run.Server.Url, run.PrefsFile, "Movie");
            // Even from the Movie scene, the first request is the login form's translations.
            Assert.Equal("translations/get_login_form_translations.json", run.Routes()[0]);
            Assert.Contains("scene: Village\n", run.Run("show HeaderManager"));

            LogOut(run);
            // The animations test scene is reached from Login, and its back button returns to
            // Login.
            Assert.Contains("scene: TestAnimations\n", run.Run("call Login.OnAnimationsBtnClick", "wait", "show"));
            Assert.Contains("scene: Login\n", run.Run("call TestAnimationScene.OnBackClick", "wait", "show"));

            // A second Server receives every request after ChangeServer. Its URL is stored under
            // the api key of PlayerPrefs.
            Server other = new Server();
            other.Start(0);
            try
            {
                run.Run("call Login.ChangeServer " + other.Url, "set Login.txtEmail aldric@example.com", "set Login.txtPassword s3cret", "call Login.OnLoginBtnClick", "wait");
                Assert.Equal(new[] { "api/login.json", "language.json", "api/startup.json", "guilds/21.json" }, other.Requests.Select(r => r.Route).Take(4));
                Assert.Equal(other.Url, PlayerPrefs.GetString("api"));
                Assert.Contains("HeaderManager/Wealth: 1,200\n", run.Run("show HeaderManager"));
            }
            finally
            {
                // Stopped in finally, so the second Server does not outlive a failed assert.
                other.Stop();
            }
        }
    }
}
