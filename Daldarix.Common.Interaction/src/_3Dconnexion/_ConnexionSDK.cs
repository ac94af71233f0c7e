/*
 * Plain value types that hold an id and a display label for action sets, categories and actions.
 * Action adds a description that is optional in its constructor.
 */
namespace _3Dconnexion
{
  public struct ActionSet
  {
    public ActionSet(string id, string label)
    {
      Id = id;
      Label = label;
    }

    public string Id;
    public string Label;
  }

  public struct Category
  {
    public Category(string id, string label)
    {
      Id = id;
      Label = label;
    }

    public string Id;
    public string Label;
  }

  public struct Action
  {
    public Action(string id, string label, string description = "")
    {
      Id = id;
      Label = label;
      Description = description;
    }

    public string Id;
    public string Label;
    public string Description;
  }
}
