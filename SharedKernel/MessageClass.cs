/*
 * An envelope of status, message and payload; ExcelUtility uses StatusId 1 for success and -1 for
 * failure.
 */
namespace SharedKernel;

public class MessageClass
{
    public int StatusId { get; set; }
    public string Message { get; set; }
    public object Data { get; set; }
}

public class MessageClass<T>
{
    public int StatusId { get; set; }
    public string Message { get; set; }
    public T Data { get; set; }
}
