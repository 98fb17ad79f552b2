/*
 * Release channel of a product or package; Stable is its only value.
 */
namespace TorveVia.Toolkit.Models;

public enum ReleaseChannel
{
    Stable
}
