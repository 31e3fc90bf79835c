/*
 * Checks that HasPermission accepts a permission query's scalar only when it is 1 or true, and
 * treats 0, DBNull and null as denied.
 */
using LordeVex.Core.Scanning;

namespace LordeVex.Tests;

public class DatabasePermissionValidatorTests
{
    [Fact]
    public void Only_a_granted_scalar_counts_as_permission()
    {
        Assert.True(DatabasePermissionValidator.HasPermission(1));
        Assert.True(DatabasePermissionValidator.HasPermission(true));
        Assert.False(DatabasePermissionValidator.HasPermission(0));
        Assert.False(DatabasePermissionValidator.HasPermission(DBNull.Value));
        Assert.False(DatabasePermissionValidator.HasPermission(null));
    }
}
