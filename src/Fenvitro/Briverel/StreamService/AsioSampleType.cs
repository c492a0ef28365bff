namespace Fenvitro.Briverel.StreamService
{
    /// <summary>
    /// Sample formats a driver gives its buffers in, with the ASIO SDK's numeric values.
    /// </summary>
    public enum AsioSampleType
    {
        Int16MSB = 0,
        Int24MSB = 1,
        Int32MSB = 2,
        Float32MSB = 3,
        Float64MSB = 4,
        Int32MSB16 = 8,
        Int32MSB18 = 9,
        Int32MSB20 = 10,
        Int32MSB24 = 11,
        Int16LSB = 16,
        Int24LSB = 17,
        Int32LSB = 18,
        Float32LSB = 19,
        Float64LSB = 20,
        Int32LSB16 = 24,
        Int32LSB18 = 25,
        Int32LSB20 = 26,
        Int32LSB24 = 27,
        DSDInt8LSB1 = 32,
        DSDInt8MSB1 = 33,
        DSDInt8NER8 = 40
    }

    /// <summary>
    /// Selectors of the driver's asioMessage callback, with the ASIO SDK's numeric values.
    /// </summary>
    public enum ASIOMessageSelector
    {
        kAsioSelectorSupported = 1,
        kAsioEngineVersion,
        kAsioResetRequest,
        kAsioBufferSizeChange,
        kAsioResyncRequest,
        kAsioLatenciesChanged,
        kAsioSupportsTimeInfo,
        kAsioSupportsTimeCode,
        kAsioMMCCommand,
        kAsioSupportsInputMonitor,
        kAsioSupportsInputGain,
        kAsioSupportsInputMeter,
        kAsioSupportsOutputGain,
        kAsioSupportsOutputMeter,
        kAsioOverload
    }
}
