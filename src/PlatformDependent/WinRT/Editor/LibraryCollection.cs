/*
 * Keeps a build's libraries in a list and finds them by a linear search on Name. Add refuses a
 * second library whose name differs only in case, so a lookup never has two matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// The libraries of a build by name, case-insensitive, in the order registered.
internal sealed class LibraryCollection : IEnumerable<Library>
{
    private readonly List<Library> libraries = new List<Library>();

    public Library this[string name]
    {
        // Null when no library has that name.
        get { return this.libraries.Find(library => string.Equals(library.Name, name, StringComparison.OrdinalIgnoreCase)); }
    }

    public void Add(Library library)
    {
        if (this[library.Name] != null)
        {
            throw new ArgumentException(string.Format("Library '{0}' is already registered.", library.Name));
        }

        this.libraries.Add(library);
    }

    public void Remove(string name)
    {
        // An unknown name does nothing: the indexer gives null, and List.Remove(null) finds
        // nothing to remove.
        this.libraries.Remove(this[name]);
    }

    public void RegisterManagedDll(string name, bool process, string directory)
    {
        this.Add(new Library(name, false, false, process, directory, "AnyCPU"));
    }

    public void RegisterPlayerWinMd(string name, string directory)
    {
        this.Add(new Library(name, true, true, false, directory, "Player"));
    }

    public IEnumerator<Library> GetEnumerator()
    {
        return this.libraries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}
