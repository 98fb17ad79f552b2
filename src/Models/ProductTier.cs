/*
 * Whether a product is offered free or paid.
 */
namespace TorveVia.Toolkit.Models;

public enum ProductTier
{
    Free,
    Paid
}
