/*
 * Small payload wrappers, each filled from its constructor, whose lowercase property becomes the
 * single key of the serialized object, such as message, error or data; GenericCodeResponse carries
 * two keys, code and message, and AppDefaults gives the int values for flag columns.
 */
namespace ApplicationCore.Common
{
    public class StringResponse
    {
        public string message { get; set; }
        public StringResponse(string message) { this.message = message; }
    }

    public class Message<T>
    {
        public T message { get; set; }
        public Message(T message) { this.message = message; }
    }

    public class ErrorResponse
    {
        public string error { get; set; }
        public ErrorResponse(string message) { error = message; }
    }

    public class SuccessResponse
    {
        public string message { get; set; }
        public SuccessResponse(string message) { this.message = message; }
    }

    /// <summary>
    /// Like ErrorResponse, but the error value can be any type, so an object or list serializes
    /// under the error key.
    /// </summary>
    public class ErrorDataBody<T>
    {
        public T error { get; set; }
        public ErrorDataBody(T error) { this.error = error; }
    }

    public class SuccessDataBody<T>
    {
        public T data { get; set; }
        public SuccessDataBody(T data) { this.data = data; }
    }

    public class GenericResponse<T>
    {
        public T data { get; set; }
        public GenericResponse(T data) { this.data = data; }
    }

    /// <summary>
    /// Example: new GenericCodeResponse&lt;int, string&gt;(2, "x") serializes with code 2 and
    /// message x.
    /// </summary>
    public class GenericCodeResponse<TCode, TMessage>
    {
        public TCode code { get; set; }
        public TMessage message { get; set; }
        public GenericCodeResponse(TCode code, TMessage message) { this.code = code; this.message = message; }
    }

    public class GenericObject<T>
    {
        public T data { get; set; }
        public GenericObject(T data) { this.data = data; }
    }

    public class InitialCreateData<T>
    {
        public T data { get; set; }
        public InitialCreateData(T data) { this.data = data; }
    }

    /// <summary>
    /// Values of the int flag columns (locked, disabled, deleted, ...).
    /// </summary>
    public static class AppDefaults
    {
        public const int YES = 1;
        public const int NO = 0;
    }
}
