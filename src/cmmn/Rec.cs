namespace cmmn
{
    /// <summary>
    /// One detection record: the time t and d, which is 1.0 when the record was detected and
    /// anything else when it was not.
    /// </summary>
    public struct Rec
    {
        public double t;
        public double d;
    }
}
