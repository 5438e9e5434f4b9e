/*
 * Schedules Android local notifications that project the player's progress at fixed points ahead
 * in time. Initialize loads message templates from the "localnotifications" TSV and clears
 * anything still pending. SetLocalNotifications cancels again, generates messages, and schedules
 * each one using its list index as its id. For every timing, generateLocalNotifications simulates
 * gold, plots, upgrades and harvest values into shared private fields and then calls
 * createDayRetainedMessage, which reads those fields to decide which templates apply. That means
 * the fields have to be filled before each call. A rain-done message is added at the end while
 * rain is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Area730.Notifications;
using Big;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class NotificationService : IInitializable
{
    /// <summary>
    /// Ids 0..29 are the only ones ever cancelled, so scheduled ids must stay below this. The 11
    /// timings plus one rain message give at most 12.
    /// </summary>
    private const int MAX_NOTIFICATIONS = 30; // Amount of notifications in the entire future

    [Inject]
    GameService game;
    [Inject]
    FacebookService FBService;
    [Inject]
    BoosterTexts boosterTexts;
    [Inject]
    LocalizationService loc;
    [Inject]
    AnalyticsService analytics;

    /// <summary>
    /// Offsets in hours from now, one candidate message per entry.
    /// </summary>
    private List<int> messageTimings;
    public List<LocalNotificationItem> Items;
    
    // Variables used in the notifications
    private List<string> friends; // Friends that play the game
    /// <summary>
    /// These fields are overwritten on every pass of the timing loop and only mean something inside
    /// that pass.
    /// </summary>
    private string nameOfNextUpgrade; // Name of next gold upgrade
    private BigDouble goldAvailable; // The amount of gold that the player will have
    private int numberOfPlotsCanUnlock; // Number of plot this player can unlock with the amount of gold
    private int numberOfUpgradesPossible; // Number of upgrades that might be possible
    private bool harvestReady; // If the player can perform a harvest
    private BigDouble numberOfSeedsPossible; // How many seed the player can collect
    private BigDouble productionBonusPossible; // How high the new production bonus can be

    /// <summary>
    /// Matched by exact name against column 0 of the TSV; weather is only used for the rain
    /// message.
    /// </summary>
    public enum MessageType
    {
        generic,
        goldAmount,
        numberOfPlots,
        friendAction,
        numberOfupgrades,
        nameOfUpgradeName,
        harvestingSeeds,
        harvestingBonus,
        weather
    }

    /// <summary>
    /// Cancelling here clears notifications left over from an earlier session as soon as the
    /// service starts.
    /// </summary>
    public void Initialize()
    {
        Debuggable.debug(this, "Initialising NotificationService.");
        Items = parseLocalNotifications();
        messageTimings = parseTimings();
    
        CancelLocalNotifications();
    }

    /// <summary>
    /// Skips the header row; column 0 is the MessageType name, where an unknown name throws, and
    /// column 1 is the localization key.
    /// </summary>
    private static List<LocalNotificationItem> parseLocalNotifications()
    {
        var preLines = TSVParser.parser.parseResource("localnotifications");
        return preLines
            .Skip(1)
            .Select(line => new LocalNotificationItem(
                (MessageType)Enum.Parse(typeof(MessageType), line[0]),
                line[1])
            ).ToList();
    }

    /// <summary>
    /// 24 to 168 are daily for the first week, then 336, 720, 1440 and 2160 hours are 14, 30, 60
    /// and 90 days.
    /// </summary>
    private List<int> parseTimings()
    {
        // Hours
        return new List<int> {24, 48, 72, 96, 120, 144, 168, 336, 720, 1440, 2160};
    }

    /// <summary>
    /// Cancelling first stops ids from a previous call from staying scheduled beside the new ones.
    /// </summary>
    public void SetLocalNotifications()
    {
        CancelLocalNotifications();

        // Generate a list of notifications to show
        var messages = generateLocalNotifications();
        if (messages.Count() > MAX_NOTIFICATIONS)
        {
            throw new SystemException("Too many notifications");
        }

        // The index becomes the notification id, so ids run 0..n-1 inside the range that
        // CancelAllAndroidLocalNotifications clears.
        foreach (var o in messages
            .Select((message, i) => new {message, i})) // Add the index to the notification
        {
            var nb = new Area730.Notifications.NotificationBuilder(o.i, "Farm Away!", o.message.text);
            nb.setSmallIcon("notification_small").setLargeIcon("notification_large").setTicker(o.message.text)
                .setDelay(o.message.delay);
            AndroidNotifications.scheduleNotification(nb.build());
        }
        Debuggable.debug(this, messages.Count() + " notifications set");
    }

    public void CancelLocalNotifications()
    {
        CancelAllAndroidLocalNotifications();
    }

    /// <summary>
    /// Any exception is reported to analytics and results in an empty list, so nothing gets
    /// scheduled.
    /// </summary>
    private List<Message> generateLocalNotifications()
    {
        try
        {
            // Rebuilt on each call: in-game friend farmers first, then Facebook friends who have a
            // first_name entry.
            friends = new List<string>();
            foreach (var friend in game.Player.FriendFarmers)
            {
                friends.Add(friend.Value.Name);
            }
            if (FBService.GetFriendsPlayingGame() != null)
            {
                foreach (Dictionary<string, object> f in FBService.GetFriendsPlayingGame())
                {
                    if (f.ContainsKey("first_name"))
                    {
                        friends.Add((string) f["first_name"]);
                    }
                }
            }
            

            // Keyed by id for ownership checks; a duplicate id in the owned list makes
            // ToDictionary throw.
            var ownedIds = game.Player.CashUpgradeItems
                .ToDictionary(i => i.id, i => i);
			
            // The first upgrade in list order that is not owned; its title is what the
            // nameOfUpgradeName message shows.
            var firstNotOwnedUpgrade = game.CashUpgrades
                .levels
                .Find(l => !ownedIds.ContainsKey(l.id));

            nameOfNextUpgrade = boosterTexts.getTitle(firstNotOwnedUpgrade);

            var messages = new List<Message>();
            foreach (var i in messageTimings) // i is in hours
            {
                var timespan = TimeSpan.FromHours(i);
                // Call the calculate functions
                goldAvailable = BigDouble.create(game.Player.Money.Value.numerator, game.Player.Money.Value.exponent);
                var statsProduced = BigDouble.create(game.Player.GenerationLifeTimeEarnings.Value.numerator, game.Player.GenerationLifeTimeEarnings.Value.exponent);
                // NOTE: the subtraction of faking the passage of time
                var timeAfterPassage = UnbiasedTime.Instance.Now().AddHours(i);
                var timeDifferenceNow = new TimeSpan(timeAfterPassage.Ticks - UnbiasedTime.Instance.Now().Ticks);
                // Comes to i hours in seconds; for example 24 gives 86400.
                float deltaTimeSeconds = (float) timeDifferenceNow.TotalSeconds;

                var goldToBeGained = game.calculateGoldGainedWhileAway(deltaTimeSeconds);
                goldAvailable += goldToBeGained;
                statsProduced += goldToBeGained;
                
                // A plot counts when it is locked and its unlock price is strictly below the
                // projected gold, while upgrades below also accept an equal price.
                var lockedPlots = game.Plots.Where(l => l.Value.GetComponent<PlotManager>().State.Locked.Value
                                                        && l.Value.GetComponent<PlotManager>().Data.Economy.IngredientUnlockPrice < goldAvailable);
                numberOfPlotsCanUnlock = lockedPlots.Count();

                var lockedUpgrades = game.CashUpgrades.levels
                    .Where(l => !ownedIds.ContainsKey(l.id)
                                && l.price <= goldAvailable);
                numberOfUpgradesPossible = lockedUpgrades.Count();

                // Seeds are computed from lifetime earnings plus the projected gain, not from
                // current money.
                numberOfSeedsPossible = game.calculateNewPrestigePoints(statsProduced);

                harvestReady = false;
                // Harvest messages require more seeds than the player already holds and at least 6
                // unlocked plots.
                if (numberOfSeedsPossible > game.Player.PrestigePoints.Value && game.UnlockedPlots.Count() >= 6)
                {
                    harvestReady = true;
                }
                // Bonus is the multiplier minus 1; for example a multiplier of 1.5 gives 0.5.
                productionBonusPossible = game.PrestigeMultiplier(numberOfSeedsPossible) - 1;

                // At most one message per timing; null means no template applied and the timing is
                // skipped.
                var dayRetainedMessage = createDayRetainedMessage(timespan);
                if (dayRetainedMessage != null)
                {
                    messages.Add(dayRetainedMessage);
                }
            }

            if (game.RainEventOn.Value)
            {
                var timeLeft = TimeSpan.FromSeconds(game.Player.RainTimer.Value);
                // Example: 600 seconds of rain left gives a delay of 570 seconds.
                var rainDoneMessage = createRainDoneMessage(timeLeft.Subtract(TimeSpan.FromSeconds(30))); // Proc 30 seconds earlier to let the player notice when the game is closed
                if (rainDoneMessage != null)
                {
                    messages.Add(rainDoneMessage);
                }
            }
			return messages;
		}
		catch (System.Exception e)
		{
			try {
				analytics.trackEvent("exception",
					new Dictionary<string, string>() {
						{"class", "NotificationService"},
						{"method", "generateLocalNotifications"},
						{"line", ""+new StackTrace(e, true).GetFrame(0).GetFileLineNumber()}
					}, 0f); //To track the amope of exceptions that ocuur in release
			}
			catch(System.Exception x) {Debuggable.debug(this, "Tried to send event to omniata, no success.", x);}
		}
		// Reached only after an exception.
		return new List<Message>();
    }

    /// <summary>
    /// Picks one weather template at random; returns null when there are none.
    /// </summary>
    private Message createRainDoneMessage(TimeSpan time)
    {
        var messages = new List<Message>();
        foreach (var messageItem in Items)
        {
            if (messageItem.type == MessageType.weather)
            {
                messages.Add(new Message(
                    time,
                    MessageType.weather,
                    loc.Text(messageItem.locKey)
                    ));
            }
        }

        Message message = null;
        if (messages.Count > 0)
        {
            // Random.Range with int arguments excludes the max, so the index is always valid.
            message = messages[Random.Range(0, messages.Count)];
        }
        else
        {
            Debug.Log("Failed to generate any notifications for rain done");
        }

        return message;
    }

    /// <summary>
    /// Collects one candidate for each template whose condition holds on the current shared fields,
    /// then picks one uniformly at random. Generic templates always qualify.
    /// </summary>
    private Message createDayRetainedMessage(TimeSpan time)
    {
        var messages = new List<Message>();
        foreach (var messageItem in Items)
        {
            switch (messageItem.type)
            {
                case MessageType.generic:
                    messages.Add(new Message(
                            time,
                            messageItem.type,
                            loc.Text(messageItem.locKey))
                        );
                    break;
                case MessageType.goldAmount:
                    if (goldAvailable > 0)
                    {
                        messages.Add(new Message(
                                time,
                                messageItem.type,
                                loc.Text(
                                    messageItem.locKey,
                                    BigString.ToString(goldAvailable, 2))
                            ));
                    }

                    break;
                case MessageType.numberOfPlots:
                    if (numberOfPlotsCanUnlock > 0)
                    {
                        messages.Add(new Message(
                                time,
                                messageItem.type,
                                loc.Text(
                                    messageItem.locKey,
                                    numberOfPlotsCanUnlock.ToString())
                            ));
                    }

                    break;
                case MessageType.friendAction:
                    if (friends.Count() > 0)
                    {
                        messages.Add(new Message(
                                time,
                                messageItem.type,
                                loc.Text(
                                    messageItem.locKey,
                                    friends[Random.Range(0, friends.Count())])
                            ));
                    }

                    break;
                case MessageType.numberOfupgrades:
                    if (numberOfUpgradesPossible > 0)
                    {
                        messages.Add(new Message(
                                time,
                                messageItem.type,
                                loc.Text(
                                    messageItem.locKey,
                                    numberOfUpgradesPossible.ToString())
                            ));
                    }

                    break;
                case MessageType.nameOfUpgradeName:
                    // Uses the affordable-upgrade count as its condition, but the name shown comes
                    // from nameOfNextUpgrade.
                    if (numberOfUpgradesPossible > 0)
                    {
                        messages.Add(new Message(
                                time,
                                messageItem.type,
                                loc.Text(
                                    messageItem.locKey,
                                    nameOfNextUpgrade)
                            ));
                    }

                    break;
                case MessageType.harvestingSeeds:
                    if (harvestReady)
                    {
                        messages.Add(new Message(
                                time,
                                messageItem.type,
                                loc.Text(
                                    messageItem.locKey,
                                    BigString.ToString(numberOfSeedsPossible, 2))
                            ));
                    }

                    break;
                case MessageType.harvestingBonus:
                    if (harvestReady)
                    {
                        messages.Add(new Message(
                            time,
                            messageItem.type,
                            loc.Text(
                                messageItem.locKey,
                                productionBonusPossible.ToString())
                        ));
                    }
                    break;

                // Skipped here because weather templates are used only by createRainDoneMessage.
                case MessageType.weather:
                    break;
                default:
                    Debug.Log("Localnotification type not recognised: " + messageItem.type);
                    break;
            }
        }

        Message message = null;
        if (messages.Count > 0)
        {
            message = messages[Random.Range(0, messages.Count)];
        }
        else
        {
            Debug.Log("Failed to generate any notifications for time: " + time.ToString());
        }

        return message;
    }

    public void RequestPermissionForNotifications()
    {
    }


    /// <summary>
    /// Clears all notifications, then cancels each id from 0 to MAX_NOTIFICATIONS-1 one by one.
    /// </summary>
    private void CancelAllAndroidLocalNotifications()
    {
        AndroidNotifications.clearAll();
        Enumerable.Range(0, MAX_NOTIFICATIONS)
            .ToList()
            .ForEach(idx => { AndroidNotifications.cancelNotification(idx); });
        Debuggable.debug(this, MAX_NOTIFICATIONS + " notifications unscheduled");
    }
}

/// <summary>
/// One TSV row: a message type and the localization key for its text.
/// </summary>
public class LocalNotificationItem
{
    public NotificationService.MessageType type;
    public string locKey;

    public LocalNotificationItem(NotificationService.MessageType type, string localizedStringKey)
    {
        this.type = type;
        locKey = localizedStringKey;
    }
}

/// <summary>
/// One notification to schedule: its delay from now, its type, and the already localized text.
/// </summary>
public class Message
{
    public TimeSpan delay;
    public NotificationService.MessageType type;
    public string text;

    public Message(TimeSpan delay, NotificationService.MessageType type, string text)
    {
        this.delay = delay;
        this.type = type;
        this.text = text;
    }
}
