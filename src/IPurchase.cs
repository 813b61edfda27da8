/// <summary>
/// Callbacks that a purchase requester gets when its purchase fails or succeeds.
/// </summary>
public interface IPurchase
{
    void PurchaseFailure();
    void PurchaseSuccess();
}
