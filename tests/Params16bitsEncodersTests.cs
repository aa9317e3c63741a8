/*
 * Exercises the encoder against a fresh kernel and files built by Program's helpers. Each test
 * gets a new instance, so the kernel's option-card and FromMultiloader values start blank and
 * false every time.
 */
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Files;
using ParametersManager.Valorizations.Parameters;
using Xunit;

public class Params16bitsEncodersTests
{
    private readonly Kernel kernel = Program.CreateKernel();

    private readonly Params16bitsEncoders.Params16bitsEncoders encoder = new();

    public Params16bitsEncodersTests()
    {
        encoder.SetKernel(kernel);
    }

    [Fact]
    public void EncodeWritesAddressAndValuePaddedThenDriveAbsentInFourBytesAnElement()
    {
        // This is F001 at 0x0101 with value 0x32, then an absent drive, then F829 at 0x0829 with
        // value 1.
        byte[] fileData = encoder.EncodeContent(Program.CreateFile("F001:101:32", "-", "F829:0829:1"));

        // The address and value are each big-endian 16-bit. The absent drive is expected as 00 01
        // 00 00.
        Assert.Equal(new byte[] { 1, 1, 0, 0x32, 0, 1, 0, 0, 8, 0x29, 0, 1 }, fileData);
    }

    [Fact]
    public void EncodeSkipsAParameterWithoutMbAddress()
    {
        FileContent file = Program.CreateFile("F001:0101:32");
        // F002 has only a value and no mbAddress.
        file.Insert(0, new FileContentElement(new Parameter("F002").AddAttribute("value", (ushort)7)));

        byte[] fileData = encoder.EncodeContent(file);

        // Only F001 is written, yet the output stays 8 bytes for the file's two elements, with
        // zeros at the end.
        Assert.Equal(new byte[] { 1, 1, 0, 0x32, 0, 0, 0, 0 }, fileData);
    }

    [Theory]
    [InlineData("0005", true)]
    [InlineData("", false)]
    [InlineData("000500", false)]
    public void CanWriteDataTakesNonEmptyEvenData(string hexData, bool expected)
    {
        Assert.Equal(expected, encoder.CanWriteData(Program.CreateFile("F001:0101:32"), System.Convert.FromHexString(hexData)));
    }

    [Fact]
    public void WriteInFileLoadsValuesNamesTheOptionCardAndSetsFromMultiloader()
    {
        FileContent file = Program.CreateFile("F001:0101:32", "-", "F829:0829:0");

        // The three big-endian words are 5, 0x0A and 2. The absent drive takes the 0x0A, so F829
        // gets 2.
        encoder.WriteInFile(file, new byte[] { 0, 5, 0, 0x0A, 0, 2 });

        Assert.Equal("5", file[0].GetAttribute().AsHexString());
        Assert.Equal("2", file[2].GetAttribute().AsHexString());
        // F829's value 2 has the label OPT_BACnet, and the card name is expected without its OPT_
        // prefix.
        Assert.Equal("BACnet", Program.OptionCard(kernel).AsString());
        Assert.True(Program.FromMultiloader(kernel).AsBoolean());
    }

    [Fact]
    public void WriteInFileWithoutSystemDeviceStillLoadsAndSetsFromMultiloader()
    {
        // GetElement now returns null for the system device.
        kernel.ElementsProvider.Register(Program.SystemBrickPath, null);
        FileContent file = Program.CreateFile("F829:0829:0");

        encoder.WriteInFile(file, new byte[] { 0, 1 });

        Assert.Equal("1", file[0].GetAttribute().AsHexString());
        // OptionCard is not read here, because its lookup would dereference the null brick.
        Assert.True(Program.FromMultiloader(kernel).AsBoolean());
    }
}
