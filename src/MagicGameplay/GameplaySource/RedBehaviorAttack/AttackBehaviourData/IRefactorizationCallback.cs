// Data that moves its old fields into the new ones
public interface IRefactorizationCallback
{
    void OnRefactorization();
}
