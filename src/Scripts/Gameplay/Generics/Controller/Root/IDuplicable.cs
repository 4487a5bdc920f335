// Marks the behaviors that are kept when a controller is duplicated
public interface IDuplicable
{
}
