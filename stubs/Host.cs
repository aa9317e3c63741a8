// Stand-in for the drive-configuration host that loads DeVar packages, with its DD.SysDev and
// ParametersManager frameworks, which no registry serves. It holds only what Params16bitsEncoders
// calls and what a host needs to build the model that it hands to an encoder.
using System;
using System.Collections.Generic;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;

namespace DD.SysDev.Architecture
{
    public class DeviceBrick
    {
    }

    /// <summary>
    /// The host's bricks, by path
    /// </summary>
    public class ElementsProvider
    {
        private readonly Dictionary<string, object> elements = new();

        public void Register(string path, object element)
        {
            elements[path] = element;
        }

        /// <returns>The brick under the path, or null where none stands there</returns>
        public T GetElement<T>(string path) where T : class
        {
            return elements.GetValueOrDefault(path) as T;
        }
    }

    public class Kernel
    {
        public ElementsProvider ElementsProvider { get; } = new();
    }
}

namespace DD.SysDev.System
{
    using ParametersManager.Architecture;

    public class SystemDeviceBrick : DeviceBrick
    {
        public ParametersManagerBrick ParametersManager { get; } = new();
    }
}

namespace ParametersManager.Architecture
{
    /// <summary>
    /// The host's parameter model: its elements by path (MDL#…|CFG#…|PRM#…|ATB#…)
    /// </summary>
    public class ParametersManagerBrick
    {
        private readonly Dictionary<string, IElement> elements = new();

        public void Add(string path, IElement element)
        {
            elements[path] = element;
        }

        public IElement GetElement(string path)
        {
            return elements.GetValueOrDefault(path);
        }

        public IAttribute GetAttribute(string path)
        {
            return GetElement(path) as IAttribute;
        }
    }
}

namespace ParametersManager.Valorizations
{
    public interface IElement
    {
        string Id { get; }

        IElement Parent { get; }
    }

    public static class HexaTool
    {
        public static byte[] HexaStringToByteArray(string hexa)
        {
            return Convert.FromHexString(hexa);
        }
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        string AsHexString();

        string AsString();

        bool AsBoolean();

        object AsObject();

        void ChangeFrom(object sender, object value);

        void ChangeFromString(object sender, string value);
    }

    /// <summary>
    /// An attribute of a parameter, with the labels that the drive's parameter model gives its values
    /// </summary>
    public class ParameterAttribute : IAttribute, IElement
    {
        private object value;

        public ParameterAttribute(IElement parent, string id, object value)
        {
            Parent = parent;
            Id = id;
            this.value = value;
        }

        public string Id { get; }

        public IElement Parent { get; }

        public Dictionary<string, string> Labels { get; } = new();

        /// <returns>The value's hex digits, without leading zeros</returns>
        public string AsHexString()
        {
            return Convert.ToInt64(value).ToString("X");
        }

        /// <returns>The current value's label where it has one, else the value as text</returns>
        public string AsString()
        {
            string text = Convert.ToString(value);
            return Labels.TryGetValue(text, out string label) ? label : text;
        }

        public bool AsBoolean()
        {
            return Convert.ToBoolean(value);
        }

        public object AsObject()
        {
            return value;
        }

        public void ChangeFrom(object sender, object value)
        {
            this.value = value;
        }

        public void ChangeFromString(object sender, string value)
        {
            this.value = value;
        }
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter : IElement
    {
        IAttribute GetAttribute(string name);
    }

    public class Parameter : IParameter
    {
        private readonly Dictionary<string, IAttribute> attributes = new();

        public Parameter(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public IElement Parent { get; }

        public ParameterAttribute AddAttribute(string name, object value)
        {
            ParameterAttribute attribute = new ParameterAttribute(this, name, value);
            attributes[name] = attribute;
            return attribute;
        }

        /// <returns>The attribute of that name, or null where the parameter has none</returns>
        public IAttribute GetAttribute(string name)
        {
            return attributes.GetValueOrDefault(name);
        }
    }
}

namespace ParametersManager.Valorizations.Files
{
    public interface IFileContent
    {
        IList<FileContentElement> GetContent();
    }

    /// <summary>
    /// A file's parameters, in order
    /// </summary>
    public class FileContent : List<FileContentElement>, IFileContent
    {
        public IList<FileContentElement> GetContent()
        {
            return this;
        }
    }

    public class FileContentElement
    {
        private readonly IAttribute attribute;

        /// <param name="attribute">The parameter's value attribute, or null for a drive absent</param>
        public FileContentElement(IAttribute attribute)
        {
            this.attribute = attribute;
        }

        public IAttribute GetAttribute()
        {
            return attribute;
        }
    }

    /// <summary>
    /// The base of a package that turns a file's content into card data and back
    /// </summary>
    public abstract class FileEncoder
    {
        protected Kernel kernel;

        /// <summary>
        /// Called by the host after creating the encoder
        /// </summary>
        public void SetKernel(Kernel kernel)
        {
            this.kernel = kernel;
        }

        public abstract byte[] EncodeContent(IFileContent fileToEncode);

        public abstract bool CanWriteData(IFileContent fileToWriteOn, byte[] fileData);

        public abstract void WriteInFile(IFileContent fileToEncode, byte[] fileData);
    }
}
