/// <summary>
/// A shop where a player customizes the vehicle they drove in. Its display calls back here to buy
/// the new look or to leave the shop without it.
/// </summary>
public interface IVehicleCustomizeShop
{
    void RequestCancel(PlayerController playerController);

    void RequestBuy(PlayerController playerController, VehicleCustomizeDataBase vehicleCustomizeData);

    bool InUse();

    int GetCost();
}
