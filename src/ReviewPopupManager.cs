/*
 * Decides when to ask the player for a store review and records the answer. On start it reopens
 * the question for each new app version. It then watches unlocked plots and opens the review menu
 * when the count changes to five and the other conditions hold.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class ReviewPopupManager : MonoBehaviour {

    [Inject]
    private GameService game;
    [Inject]
    private LocalizationService loc;

    public GameObject ReviewMenu;
    public Text ReviewText;

    string NewReview = "Main.reviewPopup.reviewPanel.popupTable.questionPanel.firstTimeDesc";
    string UpdateReview = "Main.reviewPopup.reviewPanel.popupTable.questionPanel.updateDesc";

    void Start () {

        string currentVersion = Application.version;

        // A version other than the stored one makes the player eligible again, unless they chose
        // NeedsImprovement, which persists across versions.
        if(game.Player.LastVersionReviewed.CompareTo(currentVersion) != 0) {

            if (game.Player.ReviewState.Value != PlayerData.ReviewStates.NeedsImprovement) {
                game.Player.ReviewState.Value = PlayerData.ReviewStates.Pending;
            }

            game.Player.LastVersionReviewed = currentVersion;
        }

        // Without the true argument the current count is not emitted, so only a change to five
        // triggers this, not five plots already unlocked at start.
        game.UnlockedPlots.ObserveCountChanged()
            .Where(count => count == 5)
            .Where(count => HarvestNumberGoodForReview() )
            .Where(count => !game.SunEventOn.Value)
            .Where(count => game.Player.ReviewState.Value == PlayerData.ReviewStates.Pending)
            .Where(count => Application.internetReachability != NetworkReachability.NotReachable)
            .Subscribe(count => ShowReviewPopUp())
            .AddTo(this);

        game.Player.HasReviewed
            .Select(b => b ? loc.Text(UpdateReview) : loc.Text(NewReview))
            .SubscribeToText(ReviewText)
            .AddTo(this);
    }

    bool HarvestNumberGoodForReview() {
        // True on the first harvest and every fifth; 0 also passes since 0 % 5 is 0. For example,
        // 10 passes and 7 does not.
        bool isXth = 0 == game.Player.HarvestsDone.Value % 5;
        return isXth || game.Player.HarvestsDone.Value == 1;
    }

    public void ShowReviewPopUp() {
        game.UI.OpenReviewMenu();
    }

    public void ReviewGame() {

        game.Player.ReviewState.Value = PlayerData.ReviewStates.Reviewed;
        game.Player.HasReviewed.Value = true;

        float seconds = Time.timeSinceLevelLoad;

        string reviewURL = "none";

        reviewURL = "market://details?id=com.selnevan.boots";
        Application.OpenURL(reviewURL);
	}

    public void NeedsImprovement() {

        game.Player.ReviewState.Value = PlayerData.ReviewStates.NeedsImprovement;
    }
}
