/*
 * Kind of product; a Strategy's .cs files deploy to Strategies.
 */
namespace TorveVia.Toolkit.Models;

public enum ProductType
{
    Indicator,
    Strategy,
    AddOn
}
