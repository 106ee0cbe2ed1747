/*
 * Builds a nested menu from the active permissions of the given roles. Permissions are loaded in
 * PermissionId order and de-duplicated by code. Each is then hung under its parent entry, and the
 * rest are returned as top-level items.
 */
using Application.Abstractions.Data;
using Domain.Application.Dtos;
using Domain.Application.Entities.Permissions;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace Application.Helper;

// The one menu builder: login's Permissions and the user-permissions route both call it.
public static class PermissionMenu
{
    public static async Task<List<MenuSetup>> ForRolesAsync(IUnitOfWork unitOfWork, IEnumerable<string> roleNames, CancellationToken cancellationToken)
    {
        var names = roleNames.ToList();
        // roleIds stays an unexecuted query, so the role lookup folds into the permission query as
        // a subquery instead of a separate round trip.
        var roleIds = unitOfWork.Set<IdentityRole>().Where(r => names.Contains(r.Name)).Select(r => r.Id);
        var permissions = await unitOfWork.Set<Permission>()
            .Where(p => p.IsActive && roleIds.Contains(p.RoleId))
            .OrderBy(p => p.PermissionId)
            .ToListAsync(cancellationToken);

        var items = new Dictionary<string, MenuSetup>();
        foreach (var p in permissions)
        {
            // When several roles grant the same code, TryAdd keeps the first row, which is the one
            // with the lowest PermissionId.
            items.TryAdd(p.PermissionCode, new MenuSetup
            {
                PermissionCode = p.PermissionCode,
                PermissionName = p.PermissionName,
                ParentPermissionCode = p.ParentPermissionCode,
                PermissionUrl = p.PermissionUrl,
                ImgClass = p.ImgClass,
                SectionName = p.SectionName
            });
        }

        // A row whose parent code names no permission of these roles (or itself) is a top-level entry.
        var menu = new List<MenuSetup>();
        foreach (var item in items.Values)
        {
            // A null parent code is looked up as an empty string because Dictionary rejects null
            // keys. Children are added to the parent's own object, so deeper levels nest whatever
            // order the entries arrive in.
            if (item.ParentPermissionCode != item.PermissionCode && items.TryGetValue(item.ParentPermissionCode ?? string.Empty, out var parent))
            {
                parent.Children.Add(item);
            }
            else
            {
                menu.Add(item);
            }
        }

        return menu;
    }
}
