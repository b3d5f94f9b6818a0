/*
 * Defines a three-value enumeration whose default is NONE.
 */
namespace galvoRio
{
    public enum galvoRioTypes
    {
        /// <summary>
        /// Implicitly zero, so an unset galvoRioTypes value reads as NONE.
        /// </summary>
        NONE,
        SIFT,
        VANTAGE
    }
}
