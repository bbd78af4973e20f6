namespace CustomForms.Core.Extensions
{
    //an item of a dynamic list that comes from the data model; its id is what the field stores
    public interface IDataModelField
    {
        object Id { get; }
    }
}
