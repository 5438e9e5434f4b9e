/*
 * Sets a Text component from a localization key and arguments, either at injection time or
 * whenever code calls SetText.
 */
using Zenject;
using UnityEngine.UI;
using UnityEngine;

public class LocalizedText : MonoBehaviour
{
	[Inject] private LocalizationService localization;
	public bool DrivenFromCode;
	public Text text;
	public string key = string.Empty;
	public string[] args = new string[0];
	/// <summary>
	/// Runs after injection, so localization is available; when DrivenFromCode is set, this step is
	/// skipped and the text is left to SetText.
	/// </summary>
	[PostInject] void Init() {
		if (!DrivenFromCode) {
			SetText (key, args);
		}
	}
	public void SetText(string key, params object[] args)
	{
		text.text = localization.Text (key, args);
	}
}
