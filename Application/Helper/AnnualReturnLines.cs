/*
 * Holds the mapping from an annual return row to its response DTO as an expression tree. Entity
 * Framework can then translate it into the query's column list instead of loading whole entities.
 */
using System.Linq.Expressions;
using Application.Models.EmployerReturn;
using Domain.Application.Entities;

namespace Application.Helper;

public static class AnnualReturnLines
{
    public static readonly Expression<Func<EmployerAnnualReturns, EmployerAnnualReturnsResponseDto>> ToDto = x => new EmployerAnnualReturnsResponseDto
    {
        Id = x.Id, Surname = x.Surname, Othernames = x.Othernames, StaffId = x.StaffId, TaxPayerUtin = x.TaxPayerUtin, TaxYear = x.TaxYear,
        TotalIncome = x.TotalIncome, TaxPayable = x.TaxPayable, TaxDeducted = x.TaxDeducted, TaxRemitted = x.TaxRemitted, IsApproved = x.IsApproved
    };
}
