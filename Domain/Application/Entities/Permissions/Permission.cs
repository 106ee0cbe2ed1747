/*
 * A menu permission tied to an Identity role and granted to users through UserPermission rows,
 * each linking a user id to a permission id. ParentPermissionCode lets permissions form a tree,
 * and the institution and flags narrow who sees them.
 */
using Microsoft.AspNetCore.Identity;

namespace Domain.Application.Entities.Permissions;

public class Permission
{
    public int PermissionId { get; set; }
    public string PermissionCode { get; set; }
    public string PermissionName { get; set; }
    public string ParentPermissionCode { get; set; }
    public string PermissionUrl { get; set; }
    public string MenuFileName { get; set; }
    public string ImgClass { get; set; }
    public string SectionName { get; set; }
    public string SectionImgClass { get; set; }
    public string InstitutionCode { get; set; }
    public string RoleId { get; set; }
    public bool IsActive { get; set; }
    public bool IsMainTaxAgent { get; set; }
    public bool IsFinancialInstitution { get; set; }
    public string CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public IdentityRole Role { get; set; }
    /// <summary>
    /// Starts empty, so grants can be added without a null check.
    /// </summary>
    public ICollection<UserPermission> UserPermissions { get; set; } = new List<UserPermission>();
}

public class UserPermission
{
    public int UserPermissionId { get; set; }
    /// <summary>
    /// A string, matching the string key of IdentityUser.
    /// </summary>
    public string UserId { get; set; }
    public int PermissionId { get; set; }
    public Permission Permission { get; set; }
}
