/*
 * A menu tree node; Children starts empty, so nodes can be added under a parent without a null
 * check.
 */
namespace Domain.Application.Dtos;

public class MenuSetup
{
    public string PermissionCode { get; set; }
    public string PermissionName { get; set; }
    public string ParentPermissionCode { get; set; }
    public string PermissionUrl { get; set; }
    public string ImgClass { get; set; }
    public string SectionName { get; set; }
    public List<MenuSetup> Children { get; set; } = new();
}
