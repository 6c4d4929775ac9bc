using Framework.Interfaces.CommonDataStructures;
using ValreNex.ION.ProgramServices;
using WebReach.Provider;
using Xunit;

/// <summary>
/// The provider's jobs against the device stand-in, on a devices file of the test's own
/// </summary>
public class ProviderTests : IDisposable
{
    private readonly string m_path = Path.GetTempFileName();
    private readonly StringWriter m_log = new StringWriter();
    /// <summary>
    /// Kept so Dispose can put the real error writer back.
    /// </summary>
    private readonly TextWriter m_error = Console.Error;

    public ProviderTests()
    {
        File.WriteAllText(m_path, """
            { "Meter1": { "User": "8000", "Password": "0",
              "Registers": { "100": "230.4", "200": "Off", "300": "60", "400": "True" },
              "Keys": { "300": 400 } } }
            """);
        Environment.SetEnvironmentVariable("ION_DEVICES", m_path);
        // ReportFailure writes to standard error, so its reports land in m_log for the tests to
        // check.
        Console.SetError(m_log);
    }

    public void Dispose()
    {
        Console.SetError(m_error);
        Environment.SetEnvironmentVariable("ION_DEVICES", null);
        File.Delete(m_path);
    }

    /// <summary>
    /// The defaults match Meter1's user 8000 and password 0. Tests override device or password to
    /// reach the failure paths.
    /// </summary>
    private static IONWebRequest Request(int handle, object value = null, string device = "Meter1", string password = "0")
    {
        return new IONWebRequest { DeviceName = device, HandleNumber = handle, Value = value, Device_UserName = "8000", Device_Password = password, Timeout_Seconds = 5 };
    }

    private static IONWebResponse Read(int handle)
    {
        return new WebControlProvider().ReadRegisterRequest(Request(handle));
    }

    [Fact]
    public void ReadRegisterRequest_ReturnsTheRegistersValue()
    {
        IONWebResponse response = Read(100);

        Assert.True(response.Result);
        Assert.Equal(new[] { "230.4" }, response.Values);
    }

    [Fact]
    public void WriteControlRequest_WritesPlainAndRestrictedRegisters()
    {
        var provider = new WebControlProvider();

        Assert.True(provider.WriteControlRequest(Request(200, "On")).Result);
        // Writing 300 is expected to succeed although key 400 starts True. Register 400 is
        // expected to read True again afterwards.
        Assert.True(provider.WriteControlRequest(Request(300, 50)).Result);

        Assert.Equal(new[] { "On" }, Read(200).Values);
        Assert.Equal(new[] { "50" }, Read(300).Values);
        Assert.Equal(new[] { "True" }, Read(400).Values);
    }

    [Fact]
    public void WriteToRestrictedRegister_WithoutKey_ReturnsTheDevicesExceptionAndWritesNothing()
    {
        var helper = new WebControlProviderHelper(new Program());

        // Handle 100 has no entry in Meter1's Keys, so a Key statement on it gets cause 2. The
        // test expects one exception and register 100 still at 230.4.
        IONWebResponse response = helper.WriteToRestrictedRegister("Meter1", 100, "1", "8000", "0", 5);

        Assert.False(response.Result);
        Assert.Single(response.Exceptions);
        Assert.Equal(new[] { "230.4" }, Read(100).Values);
    }

    [Fact]
    public void QueryServerProvider_ReturnsTheControlState()
    {
        // Called with no value, this is expected to return register 200's current text.
        IONWebResponse response = new QueryServerProvider().WriteControlRequest(Request(200));

        Assert.True(response.Result);
        Assert.Equal(new[] { "Off" }, response.Values);
    }

    [Fact]
    public void QueryServerProvider_OnUnknownDevice_AnswersFalseWithTheProgramsStatus()
    {
        // Meter9 is not in the file, so Device.Run returns false and Program sets UnknownDevice.
        IONWebResponse response = new QueryServerProvider().WriteControlRequest(Request(200, device: "Meter9"));

        Assert.False(response.Result);
        Assert.NotEqual(0, response.StatusCode);
    }

    [Fact]
    public void InvalidInput_IsReportedAndAnswersFalse()
    {
        IONWebResponse response = new WebControlProvider().ReadRegisterRequest(Request(100, device: ""));

        Assert.False(response.Result);
        Assert.Contains("Web Control Provider: Invalid input parameters", m_log.ToString());
    }

    [Fact]
    public void WrongPassword_AnswersCause11()
    {
        // Device.Run throws ProgramException on a wrong password. The test expects StatusCode 0,
        // one value and a single cause 11 exception.
        IONWebResponse response = new WebControlProvider().ReadRegisterRequest(Request(100, password: "1"));

        Assert.False(response.Result);
        Assert.Equal(0, response.StatusCode);
        Assert.Equal(new[] { "1" }, response.Values);
        Assert.Equal(11, Assert.Single(response.Exceptions).Cause);
    }

    [Fact]
    public void DeviceExceptions_ComeBackInExceptions()
    {
        var provider = new WebControlProvider();

        // Handle 999 has no register in Meter1. The read is expected to report cause 99, and the
        // write an exception whose Value is "999" plus a log line.
        IONWebResponse read = provider.ReadRegisterRequest(Request(999));
        IONWebResponse write = provider.WriteControlRequest(Request(999, "1"));

        Assert.False(read.Result);
        Assert.Equal("ION Exception cause = 99, reason = \"No any values returned for the Registering reading request\"",
            provider.ConvertResponseException(Assert.Single(read.Exceptions)));
        Assert.False(write.Result);
        Assert.Equal("999", Assert.Single(write.Exceptions).Value);
        Assert.Contains("Web Control Provider: ION Request: Write against (Meter1 999 1) finished with exceptions: ION Exception cause", m_log.ToString());
    }
}
