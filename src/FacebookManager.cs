/*
 * Wraps the Facebook SDK. Start initializes it and the init callback logs the login state. Login
 * asks for profile, email and friends read permissions and reports the outcome through the
 * callback it stores.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    private Action<bool> m_loginCallback;

    private void Start()
    {
        FB.Init(OnInitComplete, OnHideUnity);
    }

    public void Login(Action<bool> callback)
    {
        // Only one callback is kept, so a second Login before the first one answers replaces it.
        m_loginCallback = callback;
        List<string> list = new List<string>();
        list.Add("public_profile");
        list.Add("email");
        list.Add("user_friends");
        FB.LogInWithReadPermissions(list, HandleResult);
    }

    private void OnInitComplete()
    {
        Debug.Log("Success - Check log for details");
        Debug.Log("Success Response: OnInitComplete Called");
        Debug.Log(string.Format("OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized));
        if (AccessToken.CurrentAccessToken != null)
        {
            Debug.Log(AccessToken.CurrentAccessToken.ToString());
        }
    }

    public bool IsLoggedIn
    {
        get
        {
            return FB.IsLoggedIn;
        }
    }

    public string LoggedInID
    {
        get
        {
            return AccessToken.CurrentAccessToken.UserId;
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    protected void HandleResult(IResult result)
    {
        // An error message or a cancellation counts as failure; anything else counts as success.
        if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
        {
            m_loginCallback(false);
        }
        else
        {
            m_loginCallback(true);
        }
    }
}
