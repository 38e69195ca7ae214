namespace Framework {
  /// <summary>
  /// Builds the providers of one type. Initialize takes the services from the bootstrapper and
  /// must run before CreateProvider.
  /// </summary>
  public interface IProviderFactory {
    void Initialize();
    IProvider CreateProvider();
  }
}
