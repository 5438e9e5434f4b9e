/*
 * Holds each achievement's store ID as a compile-time string constant, so callers refer to
 * achievements by name instead of repeating raw ID strings.
 */
namespace farmaway
{
    public static class GPGSIDs
    {
        /// <summary>
        /// Being const, each value is inlined into every assembly that reads it at compile time, so
        /// changing one here only reaches callers after they are rebuilt.
        /// </summary>
        public const string achievement_5_times_the_charm = "CgkIoqDV5csfEAIQGQ";

        public const string achievement_can_i_donate_money = "CgkIoqDV5csfEAIQCA";

        public const string achievement_are_you_seeing_it_now = "CgkIoqDV5csfEAIQGw";

        public const string achievement_drowning_in_money = "CgkIoqDV5csfEAIQCg";

        public const string achievement_hunger_for_more = "CgkIoqDV5csfEAIQIw";

        public const string achievement_trillionaire = "CgkIoqDV5csfEAIQBg";

        public const string achievement_thatll_do = "CgkIoqDV5csfEAIQGA";

        /// <summary>
        /// All 44 values share the same leading characters and differ only in their last two, so an
        /// edited tail can collide with another entry instead of failing.
        /// </summary>
        public const string achievement_rainbow_six = "CgkIoqDV5csfEAIQAg";

        public const string achievement_this_is_how_you_make_money = "CgkIoqDV5csfEAIQHw";

        public const string achievement_billionaire = "CgkIoqDV5csfEAIQBQ";

        public const string achievement_experienced_farmer = "CgkIoqDV5csfEAIQGg";

        public const string achievement_tap_tap_tap = "CgkIoqDV5csfEAIQKQ";

        public const string achievement_thats_a_bunch = "CgkIoqDV5csfEAIQEQ";

        public const string achievement_seeds_of_the_universe = "CgkIoqDV5csfEAIQIg";

        public const string achievement_tap_legend = "CgkIoqDV5csfEAIQKA";

        public const string achievement_fifties_for_all = "CgkIoqDV5csfEAIQDw";

        public const string achievement_progress = "CgkIoqDV5csfEAIQHQ";

        public const string achievement_so_much_money = "CgkIoqDV5csfEAIQBw";

        public const string achievement_tap_master = "CgkIoqDV5csfEAIQJw";

        /// <summary>
        /// Declaration order carries no meaning, because the constants are independent and entries
        /// can be added or reordered without affecting the others.
        /// </summary>
        public const string achievement_first_three = "CgkIoqDV5csfEAIQAQ";

        public const string achievement_worlds_most_expensive_party = "CgkIoqDV5csfEAIQDQ";

        public const string achievement_thousand_reasons = "CgkIoqDV5csfEAIQFA";

        public const string achievement_spending_machine = "CgkIoqDV5csfEAIQIQ";

        public const string achievement_tap_hero = "CgkIoqDV5csfEAIQJg";

        public const string achievement_three_zero_zero_zero = "CgkIoqDV5csfEAIQFg";

        public const string achievement_money_for_everyone = "CgkIoqDV5csfEAIQDA";

        public const string achievement_rising_the_ranks = "CgkIoqDV5csfEAIQEg";

        public const string achievement_4k_resolutions = "CgkIoqDV5csfEAIQFw";

        public const string achievement_throwing_a_party = "CgkIoqDV5csfEAIQCw";

        public const string achievement_tap_beginner = "CgkIoqDV5csfEAIQJQ";

        public const string achievement_doing_good = "CgkIoqDV5csfEAIQDg";

        /// <summary>
        /// Two constants with the same identifier will not compile, but two constants with equal
        /// values compile without complaint.
        /// </summary>
        public const string achievement_millionaire = "CgkIoqDV5csfEAIQBA";

        public const string achievement_nine_in_a_row = "CgkIoqDV5csfEAIQAw";

        public const string achievement_doing_all_the_hard_work = "CgkIoqDV5csfEAIQLA";

        public const string achievement_theres_no_moon = "CgkIoqDV5csfEAIQHA";

        public const string achievement_seeds_of_life = "CgkIoqDV5csfEAIQIA";

        public const string achievement_how_do_they_fit_in_there = "CgkIoqDV5csfEAIQEw";

        public const string achievement_crazy_2000 = "CgkIoqDV5csfEAIQFQ";

        public const string achievement_look_its_an_idle_game = "CgkIoqDV5csfEAIQKw";

        public const string achievement_hundred_and_rising = "CgkIoqDV5csfEAIQEA";

        public const string achievement_seeds_of_time = "CgkIoqDV5csfEAIQJA";

        public const string achievement_worlds_richest_farmer = "CgkIoqDV5csfEAIQCQ";

        public const string achievement_spending_valuables = "CgkIoqDV5csfEAIQHg";

        /// <summary>
        /// No value repeats across the class, and a new entry should keep it that way, or two names
        /// would refer to the same store entry.
        /// </summary>
        public const string achievement_tap_ninja = "CgkIoqDV5csfEAIQKg";
    }
}
