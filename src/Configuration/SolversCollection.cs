namespace Optimization.Configuration
{
    using System;
    using System.Configuration;
    using System.CodeDom.Compiler;

    [ConfigurationCollection(typeof(SolverElement), CollectionType = ConfigurationElementCollectionType.BasicMapAlternate, AddItemName = "solver")]
    public class SolversCollection : ConfigurationElementCollection
    {
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        internal const string SolverElementPropertyName = "solver";
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMapAlternate;
            }
        }
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        protected override string ElementName
        {
            get
            {
                string retValue = SolverElementPropertyName;
                System.Diagnostics.Contracts.Contract.Ensures(retValue != null, "Contract.Result<string>() != null");
                return retValue;
            }
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        protected override bool IsElementName(string elementName)
        {
            return (elementName == SolverElementPropertyName);
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        protected override Object GetElementKey(ConfigurationElement element)
        {
            System.Diagnostics.Contracts.Contract.Requires(element != null, "element != null");
            object retValue = ((SolverElement)element).Name;
            System.Diagnostics.Contracts.Contract.Ensures(retValue != null, "Contract.Result<object>() != null");
            return retValue;
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        protected override ConfigurationElement CreateNewElement()
        {
            ConfigurationElement retValue = new SolverElement();
            System.Diagnostics.Contracts.Contract.Ensures(retValue != null, "Contract.Result<ConfigurationElement>() != null");
            return retValue;
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public SolverElement this[int index]
        {
            get
            {
                return (SolverElement)BaseGet(index);
            }
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public SolverElement this[object name]
        {
            get
            {
                return (SolverElement)BaseGet(name);
            }
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public void Add(SolverElement solver)
        {
            BaseAdd(solver);
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public void Remove(SolverElement solver)
        {
            System.Diagnostics.Contracts.Contract.Requires(solver != null, "solver!=null");
            BaseRemove(GetElementKey(solver));
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public SolverElement GetItemAt(int index)
        {
            return ((SolverElement)(BaseGet(index)));
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public SolverElement GetItemByKey(string name)
        {
            return ((SolverElement)(BaseGet(((object)(name)))));
        }
        
        [GeneratedCode("ConfigurationSectionDesigner.CsdFileGenerator","2.0.0.0")]
        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
