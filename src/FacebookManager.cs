/*
 * Gives UI buttons parameterless entry points into the injected FacebookService: login tagged
 * "FarmersDialog", logout and sending an app invite.
 */
using UnityEngine;
using Zenject;

public class FacebookManager : MonoBehaviour {

#pragma warning disable 0649
	
	[Inject]
	FacebookService facebook;

#pragma warning restore 0649

	//Used to call login from the GUI
	public void LoginFromFarmersDialog()
	{
		facebook.LoginToFacebook ("FarmersDialog");
	}

	//Used to call logout from the GUI
	public void Logout()
	{
		facebook.OnLogOut ();
	}

	//Used to call send app invite from the GUI
	public void SendAppInvite()
	{
		facebook.SendAppInvite();
	}
}
