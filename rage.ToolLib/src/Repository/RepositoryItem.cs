/*
 * Contract for items stored in a Repository, which keys them by Id.
 */
using System;

namespace rage.ToolLib.Repository
{
    public interface RepositoryItem
    {
        String Id { get; }
    }
}
