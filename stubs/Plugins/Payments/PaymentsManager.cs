// Stand-in for the Google Play billing plugin: every purchase is answered unpaid; nothing ever
// reports a payment.
using UnityEngine;

public static class PaymentsManager
{
    public static void Init()
    {
    }

    public static void GooglePurchaseProduct(string productId)
    {
        Debug.Log("Purchase " + productId + ": not paid");
    }
}
