namespace cmmn
{
    public class MyRNKISS
    {
        /// <summary>
        /// State of a KISS random-number generator: x is the congruential part, y the
        /// shift-register part, and z with its carry c the multiply-with-carry part. y must not
        /// be 0 and c must stay below the multiplier of the multiply-with-carry part.
        /// </summary>
        public struct myrn
        {
            public uint x, y, z, c;
        }
    }
}
