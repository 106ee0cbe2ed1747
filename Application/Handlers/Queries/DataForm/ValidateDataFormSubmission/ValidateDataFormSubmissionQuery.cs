/*
 * Names the tax year, as text, whose employer data form is checked.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Queries.DataForm.ValidateDataFormSubmission;

public record ValidateDataFormSubmissionQuery(string taxYear) : IQuery<MessageClass>;
