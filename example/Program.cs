// Does the host's part around Params16bitsEncoders: builds the host's model with the stand-in of
// stubs/, makes a file content of the command line's parameters and calls the package.
using System;
using System.Linq;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Files;
using ParametersManager.Valorizations.Parameters;

public static class Program
{
    /// <summary>
    /// Key under which CreateKernel registers the system device brick, and where OptionCard looks
    /// it up.
    /// </summary>
    public const string SystemBrickPath = "ATV212#SystemDeviceModule#SystemDeviceModule.DD.SystemDevice";
    /// <summary>
    /// Path of the option-card attribute inside the system device's parameters. It starts as an
    /// empty string, and loading data into F829 sets its name.
    /// </summary>
    public const string OptionBoardPath = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_Option Card Name";
    public const string ExtraDataPath = "ATV212#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
    /// <summary>
    /// Path of a flag in the extra-data brick. It starts false, and after a load the tests read it
    /// as true.
    /// </summary>
    public const string FromMultiloaderPath = "MDL#Environment|CFG#ApplicativeStates|ATB#FromMulitloader";

    /// <summary>
    /// The labels that the drive's parameter model gives the values of F829
    /// </summary>
    private static readonly string[] optionCards = { "OPT_None", "OPT_LonWorks", "OPT_BACnet", "OPT_Metasys N2" };

    /// <summary>
    /// Builds a new kernel on every call, so callers never share its bricks or their values.
    /// </summary>
    public static Kernel CreateKernel()
    {
        Kernel kernel = new Kernel();
        SystemDeviceBrick sysDevice = new SystemDeviceBrick();
        sysDevice.ParametersManager.Add(OptionBoardPath, new ParameterAttribute(null, "Drive_Option Card Name", ""));
        kernel.ElementsProvider.Register(SystemBrickPath, sysDevice);
        ParametersManagerBrick extraData = new ParametersManagerBrick();
        extraData.Add(FromMultiloaderPath, new ParameterAttribute(null, "FromMulitloader", false));
        kernel.ElementsProvider.Register(ExtraDataPath, extraData);
        return kernel;
    }

    /// <param name="param">ID:MBADDRESS:VALUE, the numbers in hex, or - for a drive absent</param>
    public static FileContentElement CreateElement(string param)
    {
        // A "-" gives an element with a null attribute. The encoder and Main treat that as a drive
        // absent.
        if (param == "-")
        {
            return new FileContentElement(null);
        }
        // Fewer than three fields throws IndexOutOfRangeException. A non-hex field throws
        // FormatException, and a value above FFFF throws OverflowException.
        string[] fields = param.Split(':');
        Parameter parameter = new Parameter(fields[0]);
        // For "F001:0101:32", mbAddress becomes 0x0101 (257) and value becomes 0x32 (50).
        parameter.AddAttribute("mbAddress", Convert.ToUInt16(fields[1], 16));
        ParameterAttribute value = parameter.AddAttribute("value", Convert.ToUInt16(fields[2], 16));
        // Only F829 gets labels, keyed "0" to "3", so its value can be read back as a card name.
        if (parameter.Id == "F829")
        {
            for (int i = 0; i < optionCards.Length; i++)
            {
                value.Labels[i.ToString()] = optionCards[i];
            }
        }
        return new FileContentElement(value);
    }

    public static FileContent CreateFile(params string[] parameters)
    {
        FileContent file = new FileContent();
        file.AddRange(parameters.Select(CreateElement));
        return file;
    }

    public static IAttribute OptionCard(Kernel kernel)
    {
        return kernel.ElementsProvider.GetElement<SystemDeviceBrick>(SystemBrickPath).ParametersManager.GetAttribute(OptionBoardPath);
    }

    public static IAttribute FromMultiloader(Kernel kernel)
    {
        return kernel.ElementsProvider.GetElement<ParametersManagerBrick>(ExtraDataPath).GetAttribute(FromMultiloaderPath);
    }

    /// <summary>
    /// encode PARAM... | load HEXDATA PARAM...
    /// </summary>
    public static void Main(string[] args)
    {
        // With no arguments, args[0] throws IndexOutOfRangeException.
        bool load = args[0] == "load";
        // The parameters start at index 1 for "encode", or at index 2 for "load HEX ...", which
        // skips the hex data.
        FileContent file = CreateFile(args[(load ? 2 : 1)..]);
        Kernel kernel = CreateKernel();
        Params16bitsEncoders.Params16bitsEncoders encoder = new();
        // The kernel has to be set before any encoder call, because loading writes into its
        // bricks.
        encoder.SetKernel(kernel);
        if (!load)
        {
            byte[] fileData = encoder.EncodeContent(file);
            // The hex is printed in groups of 8 digits, one group per 4-byte element. For example,
            // 12 bytes print as "01010032 00010000 08290001".
            Console.WriteLine(string.Join(" ", Convert.ToHexString(fileData).Chunk(8).Select(chars => new string(chars))));
            return;
        }
        // Throws FormatException on an odd count of digits or a non-hex character.
        byte[] data = Convert.FromHexString(args[1]);
        bool canWrite = encoder.CanWriteData(file, data);
        Console.WriteLine("can write: " + canWrite);
        if (canWrite)
        {
            // When the data is refused, the file keeps the values parsed from the command line,
            // and the lines below still print them.
            encoder.WriteInFile(file, data);
        }
        foreach (FileContentElement element in file)
        {
            IAttribute attribute = element.GetAttribute();
            // The attribute's Parent is its Parameter, so this prints for example "F001 = 32",
            // with no leading zeros.
            Console.WriteLine(attribute == null ? "- (drive absent)" : ((IElement)attribute).Parent.Id + " = " + attribute.AsHexString());
        }
        Console.WriteLine("option card: " + OptionCard(kernel).AsString());
        Console.WriteLine("FromMultiloader: " + FromMultiloader(kernel).AsBoolean());
    }
}
