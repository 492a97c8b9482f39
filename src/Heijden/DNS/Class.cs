namespace Heijden.DNS
{
    /// <summary>
    ///    CLASS fields appear in resource records. The following CLASS type codes are
    ///    defined in RFC1035
    /// </summary>
    public enum Class : ushort
    {
        /// <summary>
        ///    the Internet
        /// </summary>
        IN=1,
        /// <summary>
        ///    the CSNET class Reserved, see 3.2.1 RFC1035
        /// </summary>
        CS=2,
        /// <summary>
        ///    the CHAOS class Reserved, see 3.2.1 RFC1035
        /// </summary>
        CH=3,
        /// <summary>
        ///    Hesiod [Dyer 87] Reserved, see 3.2.1 RFC1035
        /// </summary>
        HS=4
    }

    /// <summary>
    ///    QCLASS fields appear in the question part of a query.  QCLASS values are a
    ///    superset of CLASS values; every CLASS is a valid QCLASS.   In addition to
    ///    CLASS values the following QCLASSes are defined in RFC1035
    /// </summary>
    public enum QClass : ushort
    {
        /// <summary>
        ///    the Internet
        /// </summary>
        IN=1,
        /// <summary>
        ///    the CSNET class Reserved, see 3.2.1 RFC1035
        /// </summary>
        CS=2,
        /// <summary>
        ///    the CHAOS class Reserved, see 3.2.1 RFC1035
        /// </summary>
        CH=3,
        /// <summary>
        ///    Hesiod [Dyer 87]. Reserved, see 3.2.1 RFC1035
        /// </summary>
        HS=4,
        /// <summary>
        ///    any class
        /// </summary>
        ANY=255
    }

}
