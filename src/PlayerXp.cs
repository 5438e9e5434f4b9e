/*
 * Derives the player's level, the level's bounding thresholds and the progress between them from
 * the Experience stream. The thresholds come from the "player_xp" table.
 */
using UniRx;
using System.Collections.Generic;
using System.Linq;
using System;
using Zenject;

public class PlayerXp {
    public List<PlayerXpLevel> levels;
    public ReactiveProperty<PlayerXpLevel> NextLevel;
    public ReactiveProperty<PlayerXpLevel> CurrentLevel;
    public ReactiveProperty<int> PlayerLevel;
    public IObservable<float> LevelProgress;

    public PlayerXp(PlayerData player, List<PlayerXpLevel> levels) {
        this.levels = levels;
      
        // The level is the number of leading thresholds at or below the experience, which relies
        // on the table being ascending. For example, with thresholds 0, 100 and 250 and xp 120,
        // the level is 2, CurrentLevel is levels[1] (100) and NextLevel is levels[2] (250). At or
        // past the last threshold NextLevel stays the last level and the progress is full.
        PlayerLevel = player.Experience
            .Select(xp => levels.TakeWhile(xpLevel => xpLevel.level <= xp).ToArray().Length)
            .ToReactiveProperty();

        NextLevel = PlayerLevel
            .Select(lvl => levels[Math.Min(lvl, levels.Count - 1)])
            .ToReactiveProperty();

        CurrentLevel = PlayerLevel
            .Select(lvl => levels[lvl - 1])
            .ToReactiveProperty();

        LevelProgress = player.Experience
            .Select(exp => {
                var currentXp = CurrentLevel.Value.level;
                var nextXp = NextLevel.Value.level;

                return nextXp > currentXp ? (exp - currentXp) / (nextXp - currentXp) : 1f;
            });
    }
}

public class PlayerXpLevel {
    const string XP_FILE = "player_xp";

    public long level;
    public string titleKey;

    public PlayerXpLevel(long level, string titleKey) {
        this.level = level;
        this.titleKey = titleKey;
    }

    /// <summary>
    /// Skips the header row. Column 0 is the experience threshold and column 1 is the title key.
    /// </summary>
    public static List<PlayerXpLevel> parseLevels() {
        return TSVParser.parser
            .parseResource(XP_FILE)
            .Skip(1)
            .Select(line => new PlayerXpLevel(long.Parse(line[0]), line[1]))
            .ToList();
    }
}
