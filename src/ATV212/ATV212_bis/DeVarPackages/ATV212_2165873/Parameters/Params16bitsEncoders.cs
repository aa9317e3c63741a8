/*
 * Converts between a list of drive parameter attributes and a flat byte image made of 16-bit
 * words. EncodeContent writes four bytes per content element: the register address, then the
 * value. An element with no attribute gets a fixed 0,1,0,0 record. CanWriteData accepts only
 * non-empty data of even length. WriteInFile goes the other way: parseCompatData turns the bytes
 * into one ushort per content element, and each word is written back into its attribute by
 * position. One option board name is then copied into the system device's parameters, and the
 * FromMultiloader flag is set at the end.
 */
using System;
using System.Collections.Generic;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using System.Diagnostics;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Files;


namespace Params16bitsEncoders
{
    public class Params16bitsEncoders : FileEncoder
    {
        private const string EXTRADATAPM = "ATV212#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";

        private const string FromMultiloader = "MDL#Environment|CFG#ApplicativeStates|ATB#FromMulitloader";

        private const string DOWNGRADEDMODEPATH =  "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";

        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";

        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";

        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        private const string _NONE_MODE = "NONE";

        /// <summary>
        /// Looked up again in WriteInFile each time the F829 attribute is written, so it only holds
        /// the result of the latest lookup.
        /// </summary>
        private SystemDeviceBrick sysDevice;
        private const string SYSTEM_BRICK_PATH = "ATV212#SystemDeviceModule#SystemDeviceModule.DD.SystemDevice";

        private const string ATTRIBUTE_PATH_REFERENCE = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_Reference";
        private const string OPTIONBOARD_PATH = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_Option Card Name";


        /// <summary>
        /// Reads the boolean at DOWNGRADEDCOMPATH from the given parameter manager; the cast
        /// assumes the element found there is an IAttribute.
        /// </summary>
        private bool DowngradedCom(ParametersManagerBrick envPm)
        {
            return ((IAttribute)envPm.GetElement(DOWNGRADEDCOMPATH)).AsBoolean();
        }
        /// <summary>
        /// Same lookup as DowngradedCom, but reads the mode attribute as a string.
        /// </summary>
        private string DowngradedMode(ParametersManagerBrick envPm)
        {
            return ((IAttribute)envPm.GetElement(DOWNGRADEDMODEPATH)).AsString();
        }

        /// <summary>
        /// Method that is called to get a byte array representing a list of attribute
        /// </summary>
        /// <param name="fileToEncode">a list containing attributes</param>
        /// <returns>An byte array representing the list</returns>
        public override byte[] EncodeContent(IFileContent fileToEncode)
        {


            IList<FileContentElement> parameters = fileToEncode.GetContent();

            // The buffer is sized up front at four bytes per element, two for the address and two
            // for the value.
            byte[] fileData = new byte[parameters.Count * 4];
            int fileDataIdx = 0;
            foreach (FileContentElement fce in parameters)
            {
                IAttribute attr = fce.GetAttribute();
                byte[] temp;
                if (attr != null)
                {
                    // The Modbus-style register address is not on the attribute itself but on its
                    // parent parameter, as the "mbAddress" attribute.
                    IParameter param = (IParameter)((IElement)attr).Parent;
                    if (param != null)
                    {
                        IAttribute mbAddr = param.GetAttribute("mbAddress");
                        if (mbAddr != null)
                        {

                            //register Address
                            string regAddr = mbAddr.AsHexString();
                            // Short hex strings are left-padded to four digits so the conversion
                            // can yield exactly two bytes, e.g. "C1" becomes "00C1".
                            if (mbAddr.AsHexString().Length < 4)
                            {
                                regAddr = regAddr.PadLeft(4, '0');
                            }
                            temp = HexaTool.HexaStringToByteArray(regAddr);
                            // If the conversion does not give exactly two bytes, nothing is
                            // copied, but the index still advances by two, so those two bytes stay
                            // zero.
                            if (temp.Length == 2)
                            {
                                fileData[fileDataIdx] = temp[0];
                                fileData[fileDataIdx + 1] = temp[1];
                            }

                            fileDataIdx = fileDataIdx + 2;

                            // The value gets the same four-digit padding and two-byte check as the
                            // address.
                            string value = attr.AsHexString();
                            if (attr.AsHexString().Length < 4)
                            {
                                value = value.PadLeft(4, '0');
                            }
                            temp = HexaTool.HexaStringToByteArray(value);
                            if (temp.Length == 2)
                            {
                                fileData[fileDataIdx] = temp[0];
                                fileData[fileDataIdx + 1] = temp[1];

                            }
                            fileDataIdx += 2;
                        }
                    }
                }
                else//drive absent
                {
                    // An element without an attribute becomes a fixed record: address bytes 0,1
                    // and value bytes 0,0, which the inline comment marks as drive absent.
                    fileData[fileDataIdx] = 0;
                    fileData[fileDataIdx + 1] = 1;
                    fileData[fileDataIdx + 2] = 0;//Drive Absent
                    fileData[fileDataIdx + 3] = 0;
                    fileDataIdx = fileDataIdx + 4;
                }
            }

            return fileData;
        }

        /// <summary>
        /// Determines whether a file can be written and put on the card (File Id Attribute)
        /// </summary>
        /// <param name="fileToWriteOn">The File Attribute File in which the data will be written</param>
        /// <param name="fileData">The data contains in the file</param>
        /// <returns>True if the data can be put on card</returns>
        public override bool CanWriteData(IFileContent fileToWriteOn, byte[] fileData)
        {
            bool canBuild = false;
            IList<FileContentElement> parameters = fileToWriteOn.GetContent();
            // Each 16-bit word needs two bytes, so only a non-empty, even-length array is
            // accepted.
            if (fileData.Length!=0 && fileData.Length % 2==0)
            {
                canBuild = true;
            }
            return canBuild;
        }

        /// <summary>
        /// Do what is necessary for an Uint16 file
        /// </summary>
        /// <param name="fileLength">The length (in ushort) of the file</param>
        /// <param name="compatData">the byte array containing the file Data</param>
        private ushort[] parseCompatData(int fileLength, Byte[] compatData)
        {
            // Entries past the last byte pair in compatData stay 0, and an odd trailing byte is
            // ignored.
            ushort[] result = new ushort[fileLength];
            Byte[] ushortHolder = new Byte[2];
            //ushort
            for (int i = 0; i < compatData.Length / 2; i++)
            {
                // The two bytes are swapped before BitConverter reads them, so on a little-endian
                // host the first byte of each pair becomes the high byte: 0x12,0x34 gives 0x1234.
                ushortHolder[0] = compatData[i * 2 + 1];
                ushortHolder[1] = compatData[i * 2];
                result[i] = BitConverter.ToUInt16(ushortHolder, 0);
            }
            return result;
        }
        public override void WriteInFile(IFileContent fileToEncode, byte[] fileData)
        {
            IList<FileContentElement> parameters = fileToEncode.GetContent();
            IAttribute fbSaved;
            // Reads one word per content element, two bytes each, matched to the elements by
            // position.
            ushort[] fileDataParsed = parseCompatData(parameters.Count, fileData);
            int cpt = 0;
            foreach (FileContentElement element in parameters)
            {
                fbSaved = element.GetAttribute();
                if (fbSaved != null)
                {
                    
                    // cpt advances for every element, including those without an attribute, so
                    // word i always belongs to element i.
                    ushort value = fileDataParsed[cpt];
                    if (fbSaved.AsObject() != (object)value)
                    {
                        fbSaved.ChangeFrom(this, value);

                        // When the written attribute belongs to parameter F829, its string form is
                        // copied into the option board name with the first four characters
                        // dropped, e.g. "ABCDxyz" gives "xyz". The string must have at least four
                        // characters, or Substring throws.
                        if (((IElement)fbSaved).Parent.Id == "F829")
                        {
                            sysDevice = (SystemDeviceBrick)kernel.ElementsProvider.GetElement<DeviceBrick>(SYSTEM_BRICK_PATH);
                            if (sysDevice != null)
                            {
                                IAttribute attri = sysDevice.ParametersManager.GetAttribute(OPTIONBOARD_PATH);
                                if (attri != null)
                                {
                                    String Drive_optionboard = fbSaved.AsString();
                                    attri.ChangeFromString(this, Drive_optionboard.Substring(4));
                                    Trace.WriteLine("Kor: Multiloader : OptionBoard Name  ==> " + Drive_optionboard);
                                }
                            }
                        }

                    }
                }
                cpt++;
            }
            // Runs once, after all elements are written, and sets the FromMultiloader flag in the
            // extra-data parameter model to true even when no attribute changed.
            IAttribute env = (IAttribute)kernel.ElementsProvider.GetElement<ParametersManagerBrick>(EXTRADATAPM).GetElement(FromMultiloader);
            if (env != null)
            {
                env.ChangeFrom(this, true);
            }

        }


         
    }


}
