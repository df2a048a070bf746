/*
 * Lets the user edit their profile. On display it hides the hub chrome, loads the profile
 * asynchronously and fills the slug, name fields and picture. Each slug edit calls CheckSlug,
 * which restarts a countdown run by one coroutine; when the countdown ends, the coroutine asks the
 * account service whether the slug is free and turns the field red or green. Validating sends the
 * fields, plus the stored gender and birthdate, to the account service. Logging out replaces the
 * session with a new anonymous account. ErrorObject holds the per-field marker texts and the
 * shared message line.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using AlreNor.Services;
using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Ranking;

using AlreNor.Tools.Extensions;
using AlreNor.Services.ExternalServices.Analytics;

namespace AlreNor.Hub
{
	public class ProfilePage : AbstractPage
	{
		#region Members
		private float slugTime = 0f;
		[SerializeField] private Image ProfileImage = null;
		
		[SerializeField] private InputField Slug = null;
		[SerializeField] private InputField FirstName = null;
		[SerializeField] private InputField LastName = null;
		[SerializeField] private ErrorObject ErrorFields = null;
		/// <summary>
		/// Seconds without slug edits before a check is sent; each CheckSlug call resets the
		/// countdown to this value.
		/// </summary>
		[SerializeField] private float delayBetweenSlugCheck = 0f;

		[Space, SerializeField] private GameObject MainBack = null;
		[SerializeField] private GameObject ProfileIcon = null;
		[SerializeField] private GameObject ProfileBack = null;
		[SerializeField] private GameObject Footer = null;

		[SerializeField] private Sprite NewProfileImage;
		[SerializeField] private Texture2D NewProfileTexture;

		/// <summary>
		/// Set when the profile arrives in OnDisplay. CheckSlug compares against its slug, and
		/// ClickOnValidate reuses its gender and birthdate.
		/// </summary>
		private SelfUser mySelf = null;

		/// <summary>
		/// Slug text colour read once the profile loads, used to restore the field after a red or
		/// green result.
		/// </summary>
		private Color defaultColor;

		private Sequence checkSequence = null;
		#endregion

		#region Callbacks
		/// <inherited />
		public override string Name
		{
			get
			{
				return "Profil";
			}
		}

		/// <inherited />
		public override void OnDisplay()
		{
			ProfileBack.SetActive(true);
			ProfileIcon.SetActive(false);
			MainBack.SetActive(false);
			Footer.SetActive(false);
			ErrorFields.Reset(defaultColor);
			Account.GetProfile().ThenInMainThread(mySelf =>
			{
				this.mySelf = mySelf;
				// Read before any check recolours the field, so it holds the field's normal
				// colour.
				defaultColor = Slug.textComponent.color;
				Slug.text = mySelf.Slug;
				FirstName.text = mySelf.FirstName;
				LastName.text = mySelf.LastName;
				// CheckSlug stays disabled until here because it reads mySelf.
				enabledCheck = true;

				mySelf.ProfilePicture.Then(image => {
					ProfileImage.sprite = image;
				});
			});
		}
		
		/// <inherited />
		public override void OnClose()
		{
			// Stops slug checks from running while the page is hidden.
			enabledCheck = false;
			ProfileBack.SetActive(false);
			ProfileIcon.SetActive(true);
			MainBack.SetActive(true);
			Footer.SetActive(true);
		}
		/// <summary>
		/// Remaining countdown time, reset by each CheckSlug call and reduced in 0.1 s steps by the
		/// coroutine.
		/// </summary>
		private float delayToWait = 0f;
		/// <summary>
		/// True while a countdown runs, so further edits lengthen it instead of starting a second
		/// coroutine.
		/// </summary>
		private bool coroutineLoading = false;
		private bool enabledCheck = false;

		IEnumerator CheckSlugCoroutine()
		{
			coroutineLoading = true;
			var wait = new WaitForSeconds(0.1f);
			// Example: with a 0.5 s delay, five 0.1 s waits pass. An edit after two of them resets
			// delayToWait to 0.5, so the loop runs five more times.
			while(delayToWait > 0)
			{
				yield return wait;
				delayToWait -= 0.1f;
			}
			// Check Slug; an answer for a slug that was edited since is dropped
			var slug = Slug.text;
			Account.CheckSlugAvailable(slug)
				.Then(result => {
					if(slug != Slug.text)
						return;
					if(!result) {
						Slug.textComponent.color = Color.red;
						ErrorFields.SetError("Fail", 0);
					}
					else {
						ErrorFields.Reset(defaultColor);
						Slug.textComponent.color = Color.green;
					}
				});
			// Cleared as soon as the request is sent, not when it answers, so a new edit can start
			// another countdown while a check is pending; the text comparison above discards stale
			// answers.
			coroutineLoading = false;
		}
		#endregion

		public void CheckSlug()
		{
			// Slugs shorter than three characters are not checked and keep their current colour.
			if(!enabledCheck || Slug.text.Length < 3)
				return;
			ErrorFields.Reset(defaultColor);
			// Going back to the current slug needs no request and restores the normal colour.
			if(mySelf.Slug.Equals(Slug.text))
			{
				Slug.textComponent.color = defaultColor;
				return;
			}
			delayToWait = delayBetweenSlugCheck;
			if(coroutineLoading)
				return;
			StartCoroutine(CheckSlugCoroutine());
		}

		public void ClosePage()
		{
			pageController.Close();
		}

		/// <summary> Save the users' information. </summary>
		public void ClickOnValidate()
		{
			AnalyticsCenter.SendEvent("HUB_EDIT_PROFILE");
			// The page closes only after the update succeeds; on failure the error is logged and
			// the page stays open.
			Account.UpdateUser(Slug.text, FirstName.text, LastName.text, mySelf.Gender, mySelf.Birthdate, NewProfileImage)
				.Then(result => ClosePage() )
				.Catch(Debug.LogError);
		}

		/// <summary> Log the user out and switch to a new anonymous account. </summary>
		public void Logout()
		{
			AnalyticsCenter.SendEvent("HUB_LOGOUT");
			Loader.SetActive(true);
			Account.Logout();
			// The loader stays visible until the anonymous account exists; AfterInit then
			// refreshes the page for the new account.
			Account.CreateAnonymous()
				.Then(response => {
					AfterInit();
					Loader.SetActive(false);
					ClosePage();
				})
				.Catch(err => {
					Debug.LogError(err);
					Loader.SetActive(false);
				});
		}
	}

	[System.Serializable]
	public class ErrorObject
	{
		public Text Slug;
		public Text FirstName;
		public Text LastName;
		public Text MainField;

		/// <param name="fieldNumber"> 0 if Slug, 1 if FirstName, 2 if LastName; any other value is ignored </param>
		public void SetError(string error, int fieldNumber)
		{
			if(fieldNumber > 2)
				return;
			switch(fieldNumber)
			{
				case 0 : Slug.text = "*"; break;
				case 1 : FirstName.text = "*"; break;
				case 2 : LastName.text = "*"; break;
			}
			MainField.text = error;
		}

		public void Reset(Color defaultSlug)
		{
			// Clears every marker and the message, but only the Slug marker gets its colour set
			// back.
			Slug.text = string.Empty;
			Slug.color = defaultSlug;

			FirstName.text = string.Empty;
			LastName.text = string.Empty;
			MainField.text = string.Empty;
		}
	}
}
