/*
 * Carries a payer identifier and tax year as a query object whose result is a sequence of employer
 * data forms.
 */
using System.Collections.Generic;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Employer;
using ErrorOr;

namespace Application.Handlers.Queries.ViewDataFormSubmitted
{
    public class GetViewDataFormSubmittedQuery :
        IQuery<IEnumerable<EmployerDataForm>>
    {
        public string payerUtin { get; set; }
        public int taxYear { get; set; }
    }
}
