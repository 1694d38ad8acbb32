/*
 * Declares the data contracts the client exchanges with the service for stock: packages and their
 * extractions, locations, inventory tasks, invoices, stock items, orders, requests and production
 * records. Each type is a DataContractSerializer contract with an explicit name in one shared
 * namespace, so the wire names stay fixed even if a class is renamed, and only members marked
 * DataMember are sent or read. Package, Location and InventoryTaskInfo are partial and gain client
 * behaviour in their other declarations, such as Location's ToString and InventoryTaskInfo's
 * reload event. Records refer to one another by Guid ids such as IdPackage and IdLocation, and
 * some also embed a copy of the record they refer to.
 */
using System;
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    [DataContract(Name = "Package", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class Package : Row {
        [DataMember] public string CodeName { get; set; }
        [DataMember] public string Collection { get; set; }
        [DataMember] public Entry Entry { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a package can have no location; a message that omits the member leaves it
        /// null.
        /// </summary>
        [DataMember] public Guid? IdLocation { get; set; }
        /// <summary>
        /// Null means no weight per envelope is recorded, which is distinct from a recorded 0.
        /// </summary>
        [DataMember] public decimal? WeightPerEnvelope { get; set; }
    }

    /// <summary>
    /// An extraction reaches its package only through IdPackage; it embeds no Package, so the
    /// package has to be looked up by that id.
    /// </summary>
    [DataContract(Name = "PackageExtraction", Namespace = "http://www.Dornebex.com/noah/")]
    public class PackageExtraction : Row {
        [DataMember] public decimal Amount { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdPackage { get; set; }
        /// <summary>
        /// Optional, and the contract does not record which type of record this id refers to.
        /// </summary>
        [DataMember] public Guid? IdRelated { get; set; }
        [DataMember] public Guid IdUser { get; set; }
        [DataMember] public string Subject { get; set; }
        /// <summary>
        /// A non-nullable enum, so an extraction whose Type was never set is sent as Added, the
        /// member with value 0.
        /// </summary>
        [DataMember] public PackageExtractionType Type { get; set; }
        /// <summary>
        /// Amount is always present (0 when unset) while Weight may be null; nothing in this class
        /// relates the two.
        /// </summary>
        [DataMember] public decimal? Weight { get; set; }
    }

    [DataContract(Name = "PackageExtractionInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class PackageExtractionInfo : Row { }

    /// <summary>
    /// Enum contracts travel by member name, so renaming Added or Removed changes what the service
    /// receives and expects.
    /// </summary>
    [DataContract(Name = "PackageExtractionType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum PackageExtractionType {
        [EnumMember] Added,
        [EnumMember] Removed
    }

    [DataContract(Name = "PackageExtractionsFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class PackageExtractionsFilter : Row { }

    [DataContract(Name = "PackageFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class PackageFilter : Row { }

    [DataContract(Name = "PackageInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class PackageInfo : Row {
        /// <summary>
        /// All three members are non-nullable, so a weight the service leaves out arrives as 0
        /// rather than null.
        /// </summary>
        [DataMember] public Guid IdPackage { get; set; }
        [DataMember] public decimal LockedWeight { get; set; }
        [DataMember] public decimal RemainingWeight { get; set; }
    }

    /// <summary>
    /// Classes with empty bodies add no members of their own; on the wire they carry only whatever
    /// Row declares.
    /// </summary>
    [DataContract(Name = "PackingList", Namespace = "http://www.Dornebex.com/noah/")]
    public class PackingList : Row { }

    [DataContract(Name = "TypeCollection", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeCollection : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TypePackaging", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypePackaging : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TypeExtractionMethod", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeExtractionMethod : Row { }

    [DataContract(Name = "Location", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class Location : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdParent { get; set; }
        /// <summary>
        /// The other declaration of this class returns this value from ToString unchanged, so a
        /// null Name displays as nothing.
        /// </summary>
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "InventoryTask", Namespace = "http://www.Dornebex.com/noah/")]
    public class InventoryTask : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// InventoryTaskState declares only Pending, so that is the only state this contract can
        /// name, and it is also the default of an unset State.
        /// </summary>
        [DataMember] public InventoryTaskState State { get; set; }
        [DataMember] public string Subject { get; set; }
    }

    [DataContract(Name = "InventoryTaskInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class InventoryTaskInfo : Row {
        /// <summary>
        /// The OnRequireReload event declared in the other part of this class is no DataMember, so
        /// an instance read from the service starts with no subscribers; handlers have to attach
        /// after it is received.
        /// </summary>
        [DataMember] public Guid IdInventoryTask { get; set; }
    }

    [DataContract(Name = "InventoryTaskPackage", Namespace = "http://www.Dornebex.com/noah/")]
    public class InventoryTaskPackage : Row {
        [DataMember] public bool DoChangeLocation { get; set; }
        [DataMember] public bool DoExtraction { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdLocation { get; set; }
        /// <summary>
        /// IdPackage and the embedded Package travel as separate members; nothing in this class
        /// keeps them pointing at the same package.
        /// </summary>
        [DataMember] public Guid IdPackage { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public Package Package { get; set; }
        [DataMember] public PackageExtraction PackageExtraction { get; set; }
        /// <summary>
        /// Defaults to Pending (0) when unset.
        /// </summary>
        [DataMember] public InventoryTaskPackageState State { get; set; }
        [DataMember] public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Not nullable, so a row that was never updated carries Guid.Empty here while UpdatedAt is
        /// null.
        /// </summary>
        [DataMember] public Guid UpdatedBy { get; set; }
    }

    [DataContract(Name = "InventoryTaskPackageState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum InventoryTaskPackageState {
        [EnumMember] Pending,
        [EnumMember] Ok,
        [EnumMember] Bad
    }

    [DataContract(Name = "InventoryTaskState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum InventoryTaskState {
        [EnumMember] Pending
    }

    [DataContract(Name = "Invoice", Namespace = "http://www.Dornebex.com/noah/")]
    public class Invoice : Row {
        /// <summary>
        /// The three item arrays are independent members; each is null rather than empty when the
        /// message leaves it out.
        /// </summary>
        [DataMember] public InvoiceAccessionItem[] AccessionItems { get; set; }
        [DataMember] public InvoiceAdjustmentItem[] AdjustmentItems { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public InvoiceItem[] Items { get; set; }
    }

    [DataContract(Name = "InvoiceAccessionItem", Namespace = "http://www.Dornebex.com/noah/")]
    public class InvoiceAccessionItem : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdInvoice { get; set; }
    }

    [DataContract(Name = "InvoiceAdjustmentItem", Namespace = "http://www.Dornebex.com/noah/")]
    public class InvoiceAdjustmentItem : Row {
        /// <summary>
        /// As with InventoryTaskPackage, the id and the embedded InvoiceItem are separate members
        /// that nothing here keeps in step.
        /// </summary>
        [DataMember] public Guid IdInvoiceItem { get; set; }
        [DataMember] public InvoiceItem InvoiceItem { get; set; }
    }

    /// <summary>
    /// The unit of a counted InvoiceItem; Seeds has value 0.
    /// </summary>
    [DataContract(Name = "InvoiceCountType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum InvoiceCountType {
        [EnumMember] Seeds,
        [EnumMember] Kilograms,
        [EnumMember] Items,
        [EnumMember] Cans
    }

    [DataContract(Name = "InvoiceFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class InvoiceFilter : Row { }

    [DataContract(Name = "InvoiceInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class InvoiceInfo : Row {
        [DataMember] public Guid IdInvoice { get; set; }
    }

    [DataContract(Name = "InvoiceItem", Namespace = "http://www.Dornebex.com/noah/")]
    public class InvoiceItem : Row {
        /// <summary>
        /// Count and CountType are both nullable and set independently, so an item can carry a
        /// count with no unit or a unit with no count.
        /// </summary>
        [DataMember] public decimal? Count { get; set; }
        [DataMember] public InvoiceCountType? CountType { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdDenomination { get; set; }
        [DataMember] public Guid IdInvoice { get; set; }
        [DataMember] public bool IsFromStock { get; set; }
        /// <summary>
        /// Each entry has a non-nullable Amount and an optional Weight.
        /// </summary>
        [DataMember] public InvoiceItemPackage[] PackageExtractions { get; set; }
    }

    [DataContract(Name = "InvoiceItemPackage", Namespace = "http://www.Dornebex.com/noah/")]
    public class InvoiceItemPackage : Row {
        [DataMember] public decimal Amount { get; set; }
        [DataMember] public decimal? Weight { get; set; }
    }

    [DataContract(Name = "InvoiceMessageAuthor", Namespace = "http://www.Dornebex.com/noah/")]
    public enum InvoiceMessageAuthor { }

    [DataContract(Name = "InvoiceState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum InvoiceState { }

    [DataContract(Name = "StockCategory", Namespace = "http://www.Dornebex.com/noah/")]
    public class StockCategory : Row { }

    [DataContract(Name = "StockItem", Namespace = "http://www.Dornebex.com/noah/")]
    public class StockItem : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "StockItemChange", Namespace = "http://www.Dornebex.com/noah/")]
    public class StockItemChange : Row {
        /// <summary>
        /// A change refers to its item only by IdStockItem; Amount is a plain decimal, so the
        /// contract alone fixes no sign or unit.
        /// </summary>
        [DataMember] public decimal Amount { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdStockItem { get; set; }
    }

    [DataContract(Name = "StockItemInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class StockItemInfo : Row {
        /// <summary>
        /// Non-nullable: an omitted quantity reads as 0.
        /// </summary>
        [DataMember] public decimal Quantity { get; set; }
    }

    [DataContract(Name = "StockOrder", Namespace = "http://www.Dornebex.com/noah/")]
    public class StockOrder : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public StockOrderState State { get; set; }
        [DataMember] public string Subject { get; set; }
    }

    /// <summary>
    /// Both order and request states begin with Pending (0), the value an unset State sends. They
    /// are separate enums whose second members differ, so casting between them maps by number:
    /// StockOrderState.Sent (1) would become StockRequestState.Ordered (1).
    /// </summary>
    [DataContract(Name = "StockOrderState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum StockOrderState {
        [EnumMember] Pending,
        [EnumMember] Sent,
        [EnumMember] Received,
        [EnumMember] Cancelled
    }

    [DataContract(Name = "StockRequest", Namespace = "http://www.Dornebex.com/noah/")]
    public class StockRequest : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public StockRequestState State { get; set; }
        [DataMember] public string Subject { get; set; }
    }

    [DataContract(Name = "StockRequestState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum StockRequestState {
        [EnumMember] Pending,
        [EnumMember] Ordered,
        [EnumMember] Received,
        [EnumMember] Cancelled
    }

    /// <summary>
    /// The production contracts below add no members of their own.
    /// </summary>
    [DataContract(Name = "Production", Namespace = "http://www.Dornebex.com/noah/")]
    public class Production : Row { }

    [DataContract(Name = "ProductionAccession", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionAccession : Row { }

    [DataContract(Name = "ProductionAccessionExtraction", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionAccessionExtraction : Row { }

    [DataContract(Name = "ProductionAccessionFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionAccessionFilter : Row { }

    [DataContract(Name = "ProductionEntry", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionEntry : Row { }

    [DataContract(Name = "ProductionFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionFilter : Row { }

    [DataContract(Name = "ProductionOrder", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionOrder : Row { }

    [DataContract(Name = "ProductionOrderFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionOrderFilter : Row { }

    [DataContract(Name = "ProductionOrderInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionOrderInfo : Row { }

    [DataContract(Name = "ProductionOrderPackage", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProductionOrderPackage : Row { }

    [DataContract(Name = "ProductionOrderState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ProductionOrderState { }

    [DataContract(Name = "ProductionState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ProductionState { }
}
