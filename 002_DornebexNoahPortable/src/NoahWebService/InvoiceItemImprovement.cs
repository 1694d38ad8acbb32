namespace Dornebex.Noah.Portable.NoahWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InvoiceItemImprovement", Namespace="http://www.Dornebex.com/noah/")]
    public class InvoiceItemImprovement : Row {
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Guid IdField;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Guid IdInvoiceItemField;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Guid IdTypeImprovementField;

        public TypeImprovement TypeImprovement {
            get {
                return CacheObject.LoadTypeImprovement(IdTypeImprovement);
            }
            set {
                IdTypeImprovement = value == null ? System.Guid.Empty : value.Id;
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
        public System.Guid IdInvoiceItem {
            get {
                return this.IdInvoiceItemField;
            }
            set {
                if ((this.IdInvoiceItemField.Equals(value) != true)) {
                    this.IdInvoiceItemField = value;
                    this.RaisePropertyChanged("IdInvoiceItem");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid IdTypeImprovement {
            get {
                return this.IdTypeImprovementField;
            }
            set {
                if ((this.IdTypeImprovementField.Equals(value) != true)) {
                    this.IdTypeImprovementField = value;
                    this.RaisePropertyChanged("IdTypeImprovement");
                }
            }
        }

        public InvoiceItemImprovement() {
        }
    }
}
