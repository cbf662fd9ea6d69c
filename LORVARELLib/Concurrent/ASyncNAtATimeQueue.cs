using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// <summary>
  /// Runs queued tasks with at most maxTasks of them running at once; a task counts as running
  /// until it completes the promise it was given, and then the next queued one starts.
  /// </summary>
  public sealed class ASyncNAtATimeQueue<A, B> {
    readonly Act<A, Promise<B>> execute;
    readonly uint maxTasks;
    readonly Queue<(A input, Promise<B> promise, Future<B> future)> queue =
      new Queue<(A, Promise<B>, Future<B>)>();
    uint running;

    public ASyncNAtATimeQueue(Act<A, Promise<B>> execute, uint maxTasks = 1) {
      this.execute = execute;
      this.maxTasks = maxTasks;
    }

    public Future<B> enqueue(A input) {
      var future = Future<B>.async(out var promise);
      queue.Enqueue((input, promise, future));
      runNext();
      return future;
    }

    void runNext() {
      while (running < maxTasks && queue.Count != 0) {
        var task = queue.Dequeue();
        running++;
        task.future.onComplete(_ => {
          running--;
          runNext();
        });
        execute(task.input, task.promise);
      }
    }
  }

  public static class ASyncNAtATimeQueue {
    public static ASyncNAtATimeQueue<A, B> a<A, B>(Act<A, Promise<B>> execute, uint maxTasks = 1) =>
      new ASyncNAtATimeQueue<A, B>(execute, maxTasks);
  }
}
