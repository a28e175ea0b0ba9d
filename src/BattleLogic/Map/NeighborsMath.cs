namespace Battle1
{
    public static class NeighborsMath
    {
        public const int DIR_COUNT = (int)Neighbors.MAX_VAL;

        // Turns a direction by delta steps clockwise (a negative delta turns it counterclockwise).
        public static Neighbors inc(Neighbors dir, int delta)
        {
            int res = ((int)dir + delta) % DIR_COUNT;
            if (res < 0)
            {
                res += DIR_COUNT;
            }
            return (Neighbors)res;
        }

        public static Neighbors invert(Neighbors dir)
        {
            return inc(dir, DIR_COUNT / 2);
        }

        // Number of 60 degree steps between two directions (0..3).
        public static int angleSteps(Neighbors a, Neighbors b)
        {
            int d = System.Math.Abs((int)a - (int)b) % DIR_COUNT;
            return (d > DIR_COUNT / 2) ? DIR_COUNT - d : d;
        }
    }
}
