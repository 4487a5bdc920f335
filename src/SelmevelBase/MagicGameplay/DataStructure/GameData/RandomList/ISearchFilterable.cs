// Something the editor's search can filter
public interface ISearchFilterable
{
}
