/*
 * Document category identified by a Guid CategoryId alongside its integer Id, with a flag marking
 * the category compulsory.
 */
using SharedKernel;

namespace Domain.Application.Entities.DocumentCategories;

public class DocumentCategory : Entity<int>
{    
    public Guid CategoryId { get; set; }    
    public string CategoryName { get; set; }
    public bool IsCompulsory { get; set; }
}
