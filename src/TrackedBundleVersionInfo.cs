// One released bundle version (see TrackedBundleVersion).
public class TrackedBundleVersionInfo {
    public readonly string version;

    public TrackedBundleVersionInfo(string version, int index) {
        this.version = version;
    }
}
