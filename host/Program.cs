// The start: does the engine's part so that the game runs here (see README).
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
