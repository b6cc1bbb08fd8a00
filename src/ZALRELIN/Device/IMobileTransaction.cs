namespace ZALRELIN.Device
{
  /// <summary>
  /// Transaction contract in which Rollback is synchronous while Commit returns an IAsyncTask.
  /// </summary>
  public interface IMobileTransaction
  {
    bool BeginTransaction();

    void Rollback();

    IAsyncTask Commit();
  }
}
