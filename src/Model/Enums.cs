namespace TELVETO.Model
{
    /// <summary>
    /// Kinds of user terms (UserTermModel.TypeId).
    /// </summary>
    public enum TERM_TYPE
    {
        DEMOGRAPHIC = 1,
        LOCATIONMARKETING = 2
    }

    /// <summary>
    /// Rules of a special basket (SpecialBasketModel.RuleType).
    /// </summary>
    public enum RuleType
    {
        /// <summary>
        /// Matched against the int in SpecialBasketModel.RuleType, which is read from "RuleId".
        /// </summary>
        Ruleone = 1,
        Ruletwo = 2,
        Rulethree = 3,
        Rulefour = 4
    }

    /// <summary>
    /// Availability kinds (Date, Day) and states (current, Future, Expired) of an offer.
    /// </summary>
    public enum AvaiblityType
    {
        /// <summary>
        /// Date and Day are kinds of availability, and 3 to 5 are states. A value's meaning depends
        /// on which field holds it.
        /// </summary>
        Date = 1,
        Day = 2,
        current = 3,
        Future = 4,
        Expired = 5
    }
}
