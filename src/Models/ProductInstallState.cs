/*
 * Stages a product moves through, including in-progress and rollback states.
 */
namespace TorveVia.Toolkit.Models;

public enum ProductInstallState
{
    NotInstalled,
    Installing,
    Updating,
    Installed,
    Uninstalling,
    RollingBack,
    RollbackFailed,
    Failed
}
