/*
 * Declares a store contract with two parameterless operations, Load and Save, neither returning a
 * value.
 */
namespace Pelvenia.Security
{
  public interface IStoreManager
  {
    void Load();
    void Save();
  }
}
