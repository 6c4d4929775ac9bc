// Does the host's part: calls the provider method with the given ProviderMethod id and prints its response.
// Usage: id device handle user password timeout [value]
using System.Reflection;
using Framework.Interfaces.CommonDataStructures;
using Modules.ProviderBase;
using WebReach.Provider;

if (args.Length < 6)
{
    Console.Error.WriteLine("usage: id device handle user password timeout [value]");
    return 2;
}

MethodInfo method = typeof(WebControlProvider).Assembly.GetTypes()
    .SelectMany(type => type.GetMethods())
    .First(candidate => candidate.GetCustomAttribute<ProviderMethodAttribute>()?.Id == args[0]);
object provider = Activator.CreateInstance(method.DeclaringType);

var request = new IONWebRequest
{
    DeviceName = args[1],
    HandleNumber = int.Parse(args[2]),
    Device_UserName = args[3],
    Device_Password = args[4],
    Timeout_Seconds = int.Parse(args[5]),
    Value = args.Length > 6 ? args[6] : null
};
var response = (IONWebResponse)method.Invoke(provider, new object[] { request });

Console.WriteLine("Result: " + response.Result);
Console.WriteLine("StatusCode: " + response.StatusCode);
foreach (string value in response.Values)
{
    Console.WriteLine("Value: " + value);
}
foreach (ResponseExceptionType exception in response.Exceptions)
{
    Console.WriteLine(new WebControlProvider().ConvertResponseException(exception));
}
return 0;
