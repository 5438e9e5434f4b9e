/*
 * Runs the loading scene: two splash animations, a config refresh, a forced-update check, then an
 * asynchronous load of Main that fills a progress bar. Start chains the steps with Concat, so each
 * begins after the previous completes and emits the bar value it reached. Fetched config is parsed
 * into key/value pairs, cached, and folded into settings that the later version check reads.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UniRx;
using Zenject;
using TheNextFlow.UnityPlugins;

public class loadingManager : MonoBehaviour {

	public UnityEngine.UI.Slider ProgressBar;

	[Inject] OmniataChannels channels;
	[Inject] GameSettings settings;
	[Inject] BaseData baseData;
	[Inject] StringCache configCache;
	[Inject] LocalizationService loc;

	public TransitionAnimator Transition;

	public Animator SplashAnimator;
	public Animator GameSplashAnimator;

	void Start() {
		Application.targetFrameRate = 60;
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		var arguments = new MainArguments();

		AsyncOperation asyncOperation = null;
		// An error from the splash, cache, config or version steps is swallowed by Catch, which
		// emits 50 and lets Main load anyway; errors in the scene load itself reach loadOnError.
		splash()
		  .Concat(gameSplash())
			.Concat(flushCacheIfOldSettings())
			.Concat(preLoad())
			.Concat(showForceUpdateIFTooOld())
		  .Catch((Exception _) => Observable.Return(50F))
			.Concat(
				SceneManager.LoadLevelAsync("Main", arguments)
				.SelectMany(asy => {
					asyncOperation = asy;
					float started = ProgressBar.value;
					// Maps load progress from the bar's current value up to 100; dividing by 0.9
					// is needed because Unity's progress stops at 0.9 while activation is held.
					// Example: started 60, progress 0.45 gives 60 + 0.5 × 40 = 80.
					return Observable.EveryUpdate()
					.Select(_ => started + (asy.progress / 0.9F)*(100.0F-started))
					.TakeWhile(f => f < 100)
					//if for some reason asy.progress doesn't end up at 100% we'll force ourselves to 
					.Concat(Observable.Return(100F));
				}
				)
			).Subscribe(v => {
				ProgressBar.value = v;
				// Exact equality works because the stream always ends with the appended 100; the
				// transition then starts, and the scene activates only once it has begun.
				if (v == 100.0F) {
					arguments.Transition = Transition;
					Transition.OnceStarted().Subscribe(_ => asyncOperation.allowSceneActivation = true).AddTo(this);
					Transition.StartTransition();
				}
			}, e => {
				// Falls back to a synchronous load of Main with the same arguments, so a failed
				// async load still reaches the game.
				loadOnError(e, arguments);
			}).AddTo(this);
	}

	/// <summary>
	/// Fires the Start trigger, then polls every 0.1 s until the animator reaches Hidden and emits
	/// 10; disposing the result stops polling.
	/// </summary>
	protected IObservable<float> splash() {
		return Observable.Create<float>(
			obs => {
				int state = Animator.StringToHash("Base Layer.Hidden");
				SplashAnimator.SetTrigger("Start");
				return Observable.Interval(TimeSpan.FromSeconds(0.1)).Where(_ => SplashAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == state)
					.First().Subscribe(_ => { obs.OnNext(10); obs.OnCompleted(); });
		});
	}

	protected IObservable<float> gameSplash() {
		return Observable.Create<float>(
			obs => {
				int state = Animator.StringToHash("Base Layer.gameSplashIdle");
        GameSplashAnimator.gameObject.SetActive(true);
				return Observable.Interval(TimeSpan.FromSeconds(0.1)).Where(_ => GameSplashAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == state)
					.First().Subscribe(_ => { obs.OnNext(10); obs.OnCompleted(); });
		});
	}

	protected void loadOnError(Exception e, MainArguments arguments) {
		Debug.Log("error during initialization: " + e);
		SceneManager.LoadLevel("Main", arguments);
	}

	IObservable<float> preLoad() {
		// Waits up to 10 s for the config channel; a timeout or fetch error is passed on and
		// becomes 50 through the Catch in Start.
		return Observable.Create<float>(
			obs => Configs().Timeout(TimeSpan.FromSeconds(10))
		  .CatchObserverErrors().Subscribe( list => {
				Debug.Log("Fetched configs: "+list.Count);
				// The cache is cleared before refilling, so keys absent from the new payload do
				// not survive.
				configCache.Empty();
				list.ForEach(kv => cache(kv));
				// Reassigning settings here is what lets showForceUpdateIFTooOld, which runs after
				// this step, compare against the fetched minimum version.
				settings = AbstractDependencyInstaller.customizedSettings(settings, configCache);
				obs.OnNext(30); 
				obs.OnCompleted();
			}, e => {
				obs.OnError(e);
				obs.OnCompleted();
			})
		).CatchObserverErrors();
	}

	IObservable<float> flushCacheIfOldSettings() {
		return Observable.Create<float>(
			obs => {
				if (baseData.dataVersion < GameSettings.DATA_VERSION)
					configCache.Empty();
				obs.OnNext(15);
				obs.OnCompleted();
				return new BooleanDisposable();
		});
	}

	IObservable<float> showForceUpdateIFTooOld() {
		return Observable.Return(60F)
			.SelectMany(p => {
				var ourGameVersion = new Version(TrackedBundleVersion.Current.version);
				var minimumSupportedGameVersion = new Version(settings.MinimumSupportedVersion);
				// System.Version throws on a malformed string, which the Catch in Start turns into
				// 50. When too old, Never keeps the chain from ever loading Main.
				if(ourGameVersion<minimumSupportedGameVersion) {
					ShowForceUpdateDialog();
					Transition.StartTransition();
					return Observable.Never<float>();
				} else {
					return Observable.Return(60f);
				}
			});
	}

	private void ShowForceUpdateDialog() {
		MobileNativePopups.OpenAlertDialog(
			loc.Text("ForceUpdate.Title"),
			loc.Text("ForceUpdate.Body"), 
			loc.Text("ForceUpdate.Button"), 
			delegate {
				Debuggable.debug(this, "Update button was pressed. Sending player to "+settings.AndroidUpdateUrl);
				Application.OpenURL(settings.AndroidUpdateUrl);
			}
		);
	}

	public IObservable<string> configMessagesHARDCODED() {
		var jsonFromNetwork = @"
{
	""content"": [
		{
			""Config"": {
				""ingredients"": ""ingredientName\tingredientUnlockPrice\tingredientInitialPrice\tingredientPriceMultiplier\tingredientInitialProfit\tingredientInitialTime\r\n1\t0\t3\t1.1\t1\t0.6\r\n2\t6000\t60\t1.2\t15\t6\r\n3\t720\t720\t1.3\t180\t18\r\n4\t42000\t42000\t1.4\t21000\t54\r\n5\t2.10E+07\t2.10E+06\t1.5\t1.05E+06\t162\r\n6\t3.14E+09\t3.14E+07\t1.6\t1.57E+07\t486\r\n7\t1.99E+12\t1.99E+08\t1.7\t9.95E+07\t1458\r\n8\t7.00E+16\t7.00E+08\t1.8\t3.50E+08\t4374\r\n9\t8.88E+20\t8.88E+09\t1.9\t4.44E+09\t13122""
			}
		},
		{
			""Settings"": {
				""foo"": 1, 
				""bar"": 1 
			}
		},
		{
			""Settings"": {
				""foo"": 666, 
				""baz"": 666 
			}
		}
	]
}";
	return Observable.Return(jsonFromNetwork);
	}

	void cache(KeyValuePair<string, string> kv) {
		configCache.Cache(kv.Key, kv.Value);
		Debug.Log("Cached config: "+kv.Key);
	}

	protected IObservable<string> configMessages() {
		return channels.configChannel().Select(www => www.text);
	}

	public IObservable<List<KeyValuePair<string, string>>> Configs() {
		return configMessages().Select(text => parseConfig(text));
	}

	protected List<KeyValuePair<string, string>> parseConfig(string content) {
		
		var j = JSONObject.Create(content);
			List<JSONObject> messages = j.asJSONObject("content", JSONObject.Type.ARRAY).list;
			return configs(messages).Concat(gameSettings(messages)).ToList();
	}

	protected List<KeyValuePair<string, string>> gameSettings(List<JSONObject> messages) {
		var changes = new List<KeyValuePair<string, string>>();
		
		var settingsJSON = JSONObject.obj;
		// Settings objects are merged into one in reverse message order and emitted as a single
		// Settings entry of JSON text; with no fields, nothing is added.
		messages
			.Select(m => JSONExtracting.asCustom<JSONObject>(m, "Settings", e => e, () => null))
			.Where(m => m != null)
			.Reverse()
			.ToList()
			.ForEach(m => settingsJSON.Merge(m));

		if (settingsJSON.list.Count() > 0) {
			changes.Add(new KeyValuePair<string, string>("Settings", settingsJSON.ToString()));
		}
		return changes;
	}

	/// <summary>
	/// Flattens every Config object into pairs; messages without one contribute an empty
	/// dictionary.
	/// </summary>
	protected List<KeyValuePair<string, string>> configs(List<JSONObject> messages) {
		return messages
			.SelectMany(message => JSONExtracting.asCustom<Dictionary<string,string>>(message, "Config", e => parseConfigs(e), () => new Dictionary<string, string>()))
				.ToList();
	}

	public static Dictionary<string, string> parseConfigs(JSONObject j) {
		var dict = new Dictionary<string,string>();
		for (int i = 0; i < j.keys.Count; i++) {
			try {
				var key = j.keys[i];
				// Turns literal backslash-t and backslash-n sequences into real tabs and newlines;
				// entries not readable as strings yield null and are skipped.
				var value = JSONExtracting.asCustom<string>(j, key, raw => raw.str.Replace("\\t", "\t").Replace("\\n", "\n"), () => null);
				// Keys are prefixed with Config/; a duplicate key makes Add throw, which the catch
				// logs while skipping that entry.
				if (value != null) dict.Add("Config/"+key, value);
			} catch(Exception e) {
				Debuggable.debug(j, "Skipped the config entry " + j.keys[i], e);
			}
		}
		return dict;
	}

}
