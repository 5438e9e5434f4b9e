// One released bundle version and its release number (see TrackedBundleVersion).
public class TrackedBundleVersionInfo {
    public readonly string version;
    public readonly int index;

    public TrackedBundleVersionInfo(string version, int index) {
        this.version = version;
        this.index = index;
    }
}
