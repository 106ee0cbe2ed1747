/*
 * Generic result envelope carrying data, a success flag and an optional message. Success and the
 * data constructor both default Succeeded to true.
 */
namespace Application.Helper;

public class Response<T>
{
    public Response()
    {
    }

    public Response(T data, bool succeeded = true, string message = null)
    {
        Data = data;
        Succeeded = succeeded;
        Message = message;
    }

    public T Data { get; set; }
    public bool Succeeded { get; set; }
    public string Message { get; set; }

    public static Response<T> Success(T data, string message = null) => new(data, true, message);
}
