/*
 * Fails the Main scene integration test when any Text, including inactive objects and assets found
 * by FindObjectsOfTypeAll, has no LocalizedText on its GameObject referring to it. Repeated list
 * items are skipped by hierarchy path except their Carrots instance, and every offender's path and
 * text is logged.
 */
using System.Linq;
using UnityEngine;
using Zenject;
using UnityEngine.UI;

[IntegrationTest.DynamicTest("Main")]
public class TestMainSceneIsLocalized: MonoBehaviour {
	[Inject] LocalizationService localization;

	void Start() {
		var texts = Resources.FindObjectsOfTypeAll(typeof(Text)).Select(o => (Text)o);
		var nonlocalizedText = texts
			.Where(t => t.gameObject.GetComponents<LocalizedText>().FirstOrDefault(loc => loc.text == t) == null)
			.Where(t => !isDuplicatePrefab(t.gameObject))
			;
		if(nonlocalizedText.Count() > 0) {
			var failmessage = nonlocalizedText.Count() + " nonlocalized strings found";
			Debuggable.debug(this, failmessage);
			nonlocalizedText.ToList().ForEach(nl => { 
				Debuggable.debug(this, textDescription(nl));
			});
			IntegrationTest.Fail(failmessage);
		} else {
			IntegrationTest.Pass();
		}
	}

	bool isDuplicatePrefab(GameObject go) {
		var p = path(go);
		// A match at index 0, the root object's name, does not count as greater than 0, so only
		// occurrences deeper in the path are skipped.
		if(p.IndexOf("upgradeItem_") > 0 && p.IndexOf("upgradeItem_Carrots") < 0) return true;
		if(p.IndexOf("UpgradeItem_") > 0 && p.IndexOf("UpgradeItem_Carrots") < 0) return true;
		if(p.IndexOf("friendFarmerItem_") > 0 && p.IndexOf("friendFarmerItem_Carrots") < 0) return true;
		if(p.IndexOf("Plot_") > 0 && p.IndexOf("Plot_Carrots") < 0) return true;
		return false;
	}

	string textDescription(Text t) {
		return path(t.gameObject)+": "+t.text;
	}

	/// <summary>
	/// Recurses upward, prepending each parent's name, so Canvas, Panel, Label gives
	/// Canvas.Panel.Label.
	/// </summary>
	public static string path(GameObject go, string leaf = "") {
		var parentT = go.transform.parent;
		var prepend = go.name + (leaf == string.Empty ? string.Empty : "."+leaf);
		return parentT == null ? prepend : path(parentT.gameObject, prepend);
	}

}
