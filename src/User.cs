using System;

[Serializable]
public class User {
    public string username;
    public string id;

    public void AssignUniqueID() {
        id = Guid.NewGuid().ToString();
    }
}
