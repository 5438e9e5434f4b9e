/*
 * Records every released bundle version as a static TrackedBundleVersionInfo constant, each paired
 * with a number that rises by one per release. It also builds one shared instance whose history
 * list holds them in release order, with the current version last. Callers read the current
 * version through the static Current property, which goes to that shared instance. The shared
 * instance must be declared after the version constants, because static fields initialize in
 * textual order and an earlier instance would store null references.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Keeps track of the bundle versions that have been released, and of the current one.
/// </summary>
public class TrackedBundleVersion
{
    /// <summary>
    /// A list containing *all* the previously available bundle versions.
    /// </summary>
    public ArrayList history = new ArrayList();

    /// <summary>
    /// The current bundle version.
    /// </summary>
    public TrackedBundleVersionInfo current = Version_1_2_8;

    /// <summary>
    /// Fills history in release order so that each entry's number equals its index: Version_1_0_2
    /// with 0 sits at index 0, and current (Version_1_2_8 with 13) lands at index 13. The field
    /// initializer for current has already run when this body starts, so the last Add takes that
    /// value.
    /// </summary>
    public TrackedBundleVersion()
    {
        // Initialize the history
        history.Add(Version_1_0_2);
        history.Add(Version_1_0_3);
        history.Add(Version_1_0_4);
        history.Add(Version_1_0_6);
        history.Add(Version_1_0_8);
        history.Add(Version_1_0_9);
        history.Add(Version_1_1_0);
        history.Add(Version_1_1_1);
        history.Add(Version_1_1_3);
        history.Add(Version_1_2);
        history.Add(Version_1_2_2);
        history.Add(Version_1_2_4);
        history.Add(Version_1_2_6);
        // Adding a release takes three steps: declare its own constant, add an Add for the version
        // that was current before it, and point current at the new constant. This keeps the list
        // in order with current at the end.
        history.Add(current);
    }

    /// <summary>
    /// The bundle identifier as provided in the PlayerSettings.
    /// </summary>
    public static readonly string bundleIdentifier = "com.example.boots";


    /// <summary>
    /// The version 1.0.2 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_2 = new TrackedBundleVersionInfo("1.0.2", 0);

    /// <summary>
    /// The version 1.0.3 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_3 = new TrackedBundleVersionInfo("1.0.3", 1);

    /// <summary>
    /// The version 1.0.4 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_4 = new TrackedBundleVersionInfo("1.0.4", 2);

    /// <summary>
    /// The version 1.0.6 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_6 = new TrackedBundleVersionInfo("1.0.6", 3);

    /// <summary>
    /// The version 1.0.8 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_8 = new TrackedBundleVersionInfo("1.0.8", 4);

    /// <summary>
    /// The version 1.0.9 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_9 = new TrackedBundleVersionInfo("1.0.9", 5);

    /// <summary>
    /// The version 1.1.0 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_1_0 = new TrackedBundleVersionInfo("1.1.0", 6);

    /// <summary>
    /// The version 1.1.1 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_1_1 = new TrackedBundleVersionInfo("1.1.1", 7);

    /// <summary>
    /// The version 1.1.3 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_1_3 = new TrackedBundleVersionInfo("1.1.3", 8);

    /// <summary>
    /// The version 1.2 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_2 = new TrackedBundleVersionInfo("1.2", 9);

    /// <summary>
    /// The version 1.2.2 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_2_2 = new TrackedBundleVersionInfo("1.2.2", 10);

    /// <summary>
    /// The version 1.2.4 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_2_4 = new TrackedBundleVersionInfo("1.2.4", 11);

    /// <summary>
    /// The version 1.2.6 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_2_6 = new TrackedBundleVersionInfo("1.2.6", 12);

    /// <summary>
    /// The version 1.2.8 constant.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_2_8 = new TrackedBundleVersionInfo("1.2.8", 13);

    /// <summary>
    /// The singleton instance of the TrackedBundleVersion class.
    /// </summary>
    public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();

    /// <summary>
    /// The current bundle version. Convenience for TrackedBundleVersion.Instance.current.
    /// </summary>
    public static TrackedBundleVersionInfo Current
    {
        // Reads through the shared instance; since current is a public field, assigning
        // Instance.current changes what this returns but leaves history as it was.
        get { return Instance.current; }
    }

    /// <summary>
    /// The android bundle version code.
    /// </summary>
    public static int CurrentAndroidBundleVersionCode
    {
        // Returns a fixed literal that is not read from Current or history, so changing current
        // leaves this value the same; it has to be set here separately.
        get { return 12; }
    }
}
