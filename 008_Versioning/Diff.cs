namespace CalvaRex.Versioning
{
    public static class Diff
    {
        public static void Main(string[] args)
        {
        }
    }
}
