namespace Ralbevel.Exceptions
{
    /// <summary>
    /// What the user is offered when a component of the program is missing.
    /// </summary>
    public enum ActionType
    {
        OfferRepairAndOrUpdateFromBugreport
    }
}
