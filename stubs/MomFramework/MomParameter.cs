// Stands in for the ERP host's MOM parameter model (UFIDA.U8.U8MOMAPIFramework.MomParameter): the
// parameters of a service operation, built from its service description.
using System;
using System.Collections.Generic;
using System.Xml;
using SelsaRo.AIF.MOM.Common.MessageObjectModel.ParameterModel;

namespace UFIDA.U8.U8MOMAPIFramework.MomParameter
{
    public enum MomParaDirection
    {
        In,
        Out,
        InOut,
        Return,
        MomParaInput = In,
        MomParaOutput = Out,
        MomParaInputOutput = InOut
    }

    public delegate void MomReturnEventHandler(object sender, EventArgs e);

    public interface IParameter
    {
        string Name { get; }

        string Type { get; }

        object Value { get; set; }

        int Index { get; }
    }

    public interface IMomParameter : IParameter
    {
        MomParaDirection Direction { get; }

        bool ByRef { get; }

        bool IsOptional { get; }

        /// <summary>Every attribute of the parameter's description by name; uapMetaType (basic), uapMetaID (empty), isBoHead and isBoBody (false) are always there.</summary>
        Dictionary<string, object> Properties { get; }

        /// <summary>Raised when the call has returned a value to this parameter.</summary>
        event MomReturnEventHandler ReturnNotifyEvent;
    }

    /// <summary>
    /// A parameter from its description; its Type is its kind (uapMetaType: basic, entity, extensionEntity),
    /// the .NET type the description names is in Properties["type"].
    /// </summary>
    internal class MomParameter : IMomParameter
    {
        private static readonly Dictionary<string, MomParaDirection> Directions = new Dictionary<string, MomParaDirection>
        {
            { "in", MomParaDirection.In }, { "out", MomParaDirection.Out }, { "inout", MomParaDirection.InOut }, { "retval", MomParaDirection.Return }
        };

        public MomParameter(XmlElement description, int index)
        {
            Properties["uapMetaType"] = "basic";
            Properties["uapMetaID"] = string.Empty;
            Properties["isBoHead"] = "false";
            Properties["isBoBody"] = "false";
            foreach (XmlAttribute attr in description.Attributes)
            {
                Properties[attr.Name] = attr.Value;
            }
            Name = description.GetAttribute("name");
            Type = description.GetAttribute("uapMetaType");
            Direction = Directions[description.GetAttribute("direction").ToLower()];
            IsOptional = description.GetAttribute("optional") == "true";
            Index = index;
        }

        public string Name { get; private set; }

        public string Type { get; private set; }

        public object Value { get; set; }

        public int Index { get; private set; }

        public MomParaDirection Direction { get; private set; }

        public bool ByRef
        {
            get { return Direction != MomParaDirection.In; }
        }

        public bool IsOptional { get; private set; }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public event MomReturnEventHandler ReturnNotifyEvent;
    }

    /// <summary>The parameters of a service operation by name, in the order of its description.</summary>
    public class MomServiceParameterSet
    {
        public MomServiceParameterSet(MomServiceDescription description)
        {
            OperationName = description.Operation.GetAttribute("name");
            foreach (XmlElement parameter in description.Operation.SelectNodes("parameters/parameter"))
            {
                MomParameter momParameter = new MomParameter(parameter, MomParamters.Count);
                MomParamters.Add(momParameter.Name, momParameter);
            }
        }

        public string OperationName { get; private set; }

        public Dictionary<string, IMomParameter> MomParamters { get; } = new Dictionary<string, IMomParameter>();
    }
}
