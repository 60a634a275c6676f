namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// A model that holds a postal address.
    /// </summary>
    public interface IAddress
    {
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Zip { get; set; }
        string PhoneNumber { get; set; }
    }
}
