using Assets._Controllable.BasicEntity;
using UnityEngine;

/// <summary>
/// Opens the vendor's shop while the local hero stands in its area and closes it when the hero
/// leaves or dies.
/// </summary>
public class CustomerListener : MonoBehaviour
{
    private Attacker customer;
    private VendorEntity vendor;
    private bool isInside;

    public void Setup(Attacker customer, VendorEntity vendor)
    {
        this.customer = customer;
        this.vendor = vendor;
    }

    private void Update()
    {
        if (customer == null || vendor == null)
            return;

        bool inside = customer.IsAlive && vendor.HasInCatchArea(customer);
        if (inside == isInside)
            return;

        isInside = inside;
        if (inside)
            vendor.OpenShop(this);
        else
            vendor.CloseShop(this);
    }
}
