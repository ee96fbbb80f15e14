/*
 * Exposes DragFilesPath, a read-only property returning a list of path strings.
 */
using System.Collections.Generic;

namespace SolveRex.View.Behaviors {
  public interface IFileDrop{
    List<string> DragFilesPath { get; }
  }
}
