/*
 * Configuration read through IOptions: the spreadsheet template file names, of which the
 * withholding one is resolved under TemplateFolders, plus UploadFolder.
 */
namespace Application.Helper;

public class AppSettings
{
    public string AnnualReturnsTemplateName { get; set; }
    public string FormAReturnsTemplateName { get; set; }
    public string MonthlyScheduleTemplateName { get; set; }
    public string EmployeeRegistrationTemplateName { get; set; }
    public string WithholdingReturnsTemplateName { get; set; }
    public string UploadFolder { get; set; }
}
