/*
 * Asks for the profile picture of the user with the given taxpayer reference number.
 */
using Application.Abstractions.Messaging;
using Application.Helper;

namespace Application.Handlers.Queries.GetProfilePicture;

public class GetProfilePictureQuery : IQuery<Response<string>>
{
    public string taxPayerRefNo { get; set; }
}
