namespace Dornebex.Noah.Portable.NoahWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InvoiceMessage", Namespace="http://www.Dornebex.com/noah/")]
    public class InvoiceMessage : Row {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private InvoiceMessageAuthor AuthorTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime CreatedAtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.Guid> IdAuthorField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdInvoiceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public InvoiceMessageAuthor AuthorType {
            get {
                return this.AuthorTypeField;
            }
            set {
                if ((this.AuthorTypeField.Equals(value) != true)) {
                    this.AuthorTypeField = value;
                    this.RaisePropertyChanged("AuthorType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreatedAt {
            get {
                return this.CreatedAtField;
            }
            set {
                if ((this.CreatedAtField.Equals(value) != true)) {
                    this.CreatedAtField = value;
                    this.RaisePropertyChanged("CreatedAt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> IdAuthor {
            get {
                return this.IdAuthorField;
            }
            set {
                if ((this.IdAuthorField.Equals(value) != true)) {
                    this.IdAuthorField = value;
                    this.RaisePropertyChanged("IdAuthor");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid IdInvoice {
            get {
                return this.IdInvoiceField;
            }
            set {
                if ((this.IdInvoiceField.Equals(value) != true)) {
                    this.IdInvoiceField = value;
                    this.RaisePropertyChanged("IdInvoice");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Market", Namespace="http://www.Dornebex.com/noah/")]
    public class Market : Row {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<long> HectaresField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> HybridFarmerPriceKgEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> HybridFarmerPriceMxEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> HybridImporterPriceKgEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> HybridImporterPriceMxEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> HybridPercentageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdCountryField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IdSpeciesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.Guid> IdSubspeciesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.Guid> IdSubsubspeciesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LeadingVarietyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> OPFarmerPriceKgEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> OPFarmerPriceMxEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> OPImporterPriceKgEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> OPImporterPriceMxEURField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> OPPercentageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<long> SeedsPerHectareField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> Hectares {
            get {
                return this.HectaresField;
            }
            set {
                if ((this.HectaresField.Equals(value) != true)) {
                    this.HectaresField = value;
                    this.RaisePropertyChanged("Hectares");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> HybridFarmerPriceKgEUR {
            get {
                return this.HybridFarmerPriceKgEURField;
            }
            set {
                if ((this.HybridFarmerPriceKgEURField.Equals(value) != true)) {
                    this.HybridFarmerPriceKgEURField = value;
                    this.RaisePropertyChanged("HybridFarmerPriceKgEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> HybridFarmerPriceMxEUR {
            get {
                return this.HybridFarmerPriceMxEURField;
            }
            set {
                if ((this.HybridFarmerPriceMxEURField.Equals(value) != true)) {
                    this.HybridFarmerPriceMxEURField = value;
                    this.RaisePropertyChanged("HybridFarmerPriceMxEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> HybridImporterPriceKgEUR {
            get {
                return this.HybridImporterPriceKgEURField;
            }
            set {
                if ((this.HybridImporterPriceKgEURField.Equals(value) != true)) {
                    this.HybridImporterPriceKgEURField = value;
                    this.RaisePropertyChanged("HybridImporterPriceKgEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> HybridImporterPriceMxEUR {
            get {
                return this.HybridImporterPriceMxEURField;
            }
            set {
                if ((this.HybridImporterPriceMxEURField.Equals(value) != true)) {
                    this.HybridImporterPriceMxEURField = value;
                    this.RaisePropertyChanged("HybridImporterPriceMxEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> HybridPercentage {
            get {
                return this.HybridPercentageField;
            }
            set {
                if ((this.HybridPercentageField.Equals(value) != true)) {
                    this.HybridPercentageField = value;
                    this.RaisePropertyChanged("HybridPercentage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid IdCountry {
            get {
                return this.IdCountryField;
            }
            set {
                if ((this.IdCountryField.Equals(value) != true)) {
                    this.IdCountryField = value;
                    this.RaisePropertyChanged("IdCountry");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid IdSpecies {
            get {
                return this.IdSpeciesField;
            }
            set {
                if ((this.IdSpeciesField.Equals(value) != true)) {
                    this.IdSpeciesField = value;
                    this.RaisePropertyChanged("IdSpecies");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> IdSubspecies {
            get {
                return this.IdSubspeciesField;
            }
            set {
                if ((this.IdSubspeciesField.Equals(value) != true)) {
                    this.IdSubspeciesField = value;
                    this.RaisePropertyChanged("IdSubspecies");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> IdSubsubspecies {
            get {
                return this.IdSubsubspeciesField;
            }
            set {
                if ((this.IdSubsubspeciesField.Equals(value) != true)) {
                    this.IdSubsubspeciesField = value;
                    this.RaisePropertyChanged("IdSubsubspecies");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LeadingVariety {
            get {
                return this.LeadingVarietyField;
            }
            set {
                if ((object.ReferenceEquals(this.LeadingVarietyField, value) != true)) {
                    this.LeadingVarietyField = value;
                    this.RaisePropertyChanged("LeadingVariety");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> OPFarmerPriceKgEUR {
            get {
                return this.OPFarmerPriceKgEURField;
            }
            set {
                if ((this.OPFarmerPriceKgEURField.Equals(value) != true)) {
                    this.OPFarmerPriceKgEURField = value;
                    this.RaisePropertyChanged("OPFarmerPriceKgEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> OPFarmerPriceMxEUR {
            get {
                return this.OPFarmerPriceMxEURField;
            }
            set {
                if ((this.OPFarmerPriceMxEURField.Equals(value) != true)) {
                    this.OPFarmerPriceMxEURField = value;
                    this.RaisePropertyChanged("OPFarmerPriceMxEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> OPImporterPriceKgEUR {
            get {
                return this.OPImporterPriceKgEURField;
            }
            set {
                if ((this.OPImporterPriceKgEURField.Equals(value) != true)) {
                    this.OPImporterPriceKgEURField = value;
                    this.RaisePropertyChanged("OPImporterPriceKgEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> OPImporterPriceMxEUR {
            get {
                return this.OPImporterPriceMxEURField;
            }
            set {
                if ((this.OPImporterPriceMxEURField.Equals(value) != true)) {
                    this.OPImporterPriceMxEURField = value;
                    this.RaisePropertyChanged("OPImporterPriceMxEUR");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> OPPercentage {
            get {
                return this.OPPercentageField;
            }
            set {
                if ((this.OPPercentageField.Equals(value) != true)) {
                    this.OPPercentageField = value;
                    this.RaisePropertyChanged("OPPercentage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> SeedsPerHectare {
            get {
                return this.SeedsPerHectareField;
            }
            set {
                if ((this.SeedsPerHectareField.Equals(value) != true)) {
                    this.SeedsPerHectareField = value;
                    this.RaisePropertyChanged("SeedsPerHectare");
                }
            }
        }
    }
}
