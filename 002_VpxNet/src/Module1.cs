/*
 * Scales a 16-bit interleaved UV plane, either by copying every n-th row or by 2x upsampling.
 * Alongside this it provides the start-up and shutdown plumbing of a mixed managed and native C++
 * module: load-exception helpers, per-domain registration counting, a GCHandle kept in a 32-bit
 * slot, a reference-counted monitor lock and growable exit-callback lists. The GCHandle holds the
 * error text that is reported if loading fails. InitializeLanguageSupport increments
 * AppDomainCount before the rest of set-up, and DomainUnload or Cleanup decrement it. The exit
 * lists keep encoded begin and end pointers and are appended to only while the lock created
 * through InitializeLock is held.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Returns 0 when one of the cases below handles the sizes, and -1 for bad arguments or any
    /// other size pairing. Widths count UV pairs.
    /// </summary>
    internal static unsafe int UVScale_16(
      ushort* src_uv,
      int src_stride_uv,
      int src_width,
      int src_height,
      ushort* dst_uv,
      int dst_stride_uv,
      int dst_width,
      int dst_height,
      libyuv.FilterMode filtering)
    {
        // Sizes above 32768 are rejected, as are a zero source height and any nonpositive
        // destination size. A negative src_height passes and marks a bottom-up image.
        if (src_uv == null || src_width <= 0 || (src_height == 0 || src_width > 32768) || (src_height > 32768 || dst_uv == null || (dst_width <= 0 || dst_height <= 0)))
            return -1;
        // The filter is chosen from the sizes as passed, before a negative height is flipped
        // below.
        libyuv.FilterMode filterMode = ScaleFilterReduce(src_width, src_height, dst_width, dst_height, filtering);
        if (src_height < 0)
        {
            // Start at the last row and walk upward with a negated stride. For example, height 4
            // and stride 100 start at offset 300 and step by -100.
            src_height = -src_height;
            src_uv = src_uv + (src_height - 1) * src_stride_uv;
            src_stride_uv = -src_stride_uv;
        }
        // Without a filter, with equal widths and a source height that is an exact multiple, rows
        // are point-sampled. dst_height is positive here, so the modulo is defined.
        if (filterMode == libyuv.FilterMode.kFilterNone && src_width == dst_width && src_height % dst_height == 0)
        {
            if (dst_height == 1)
            {
                // A single output row takes the middle source row: row 2 of 5, or row 1 of 4.
                ushort* middleRow = src_uv + (src_height - 1) / 2 * src_stride_uv;
                if (middleRow != null)
                {
                    // Each row is dst_width pairs, so dst_width << 1 ushorts are copied per row.
                    CopyPlane_16(middleRow, src_stride_uv, dst_uv, dst_stride_uv, dst_width << 1, 1);
                }
            }
            else
            {
                // A stride of rowStep rows makes the copy take every rowStep-th row, starting at
                // the centre of the first group. For example, 9 rows scaled to 3 give rowStep 3
                // and copy rows 1, 4 and 7.
                int rowStep = src_height / dst_height;
                int stride = rowStep * src_stride_uv;
                ushort* firstRow = src_uv + (rowStep - 1) / 2 * src_stride_uv;
                if (firstRow != null)
                {
                    CopyPlane_16(firstRow, stride, dst_uv, dst_stride_uv, dst_width << 1, dst_height);
                }
            }
            return 0;
        }
        // (dst_width + 1) / 2 == src_width accepts both twice the width and twice minus one, so 4
        // source pairs match 7 or 8. Heights are not compared in this test.
        if (filterMode != libyuv.FilterMode.kFilterNone && (dst_width + 1) / 2 == src_width)
        {
            ScaleUVLinearUp2_16(src_width, src_height, dst_width, dst_height, src_stride_uv, dst_stride_uv, src_uv, dst_uv);
            return 0;
        }
        if ((dst_height + 1) / 2 == src_height && (dst_width + 1) / 2 == src_width && (filterMode == libyuv.FilterMode.kFilterBilinear || filterMode == libyuv.FilterMode.kFilterBox))
        {
            ScaleUVBilinearUp2_16(src_width, src_height, dst_width, dst_height, src_stride_uv, dst_stride_uv, src_uv, dst_uv);
            return 0;
        }
        // Any other combination, such as downscaling with a filter or an unfiltered height that is
        // not a multiple, is reported as -1.
        return -1;
    }
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException) => throw new e.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    internal static void ThrowModuleLoadException(string errorMessage) => throw new e.ModuleLoadException(errorMessage);
    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException) => throw new e.ModuleLoadException(errorMessage, innerException);
    internal static void RegisterModuleUninitializer(EventHandler handler) => e.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    /// <summary>
    /// Reads the native GUID layout field by field: a 32-bit value at offset 0, 16-bit values at
    /// offsets 4 and 6, then the single bytes at offsets 8 to 15.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Guid FromGUID(_GUID* guid) => new Guid(*(uint*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        uint scrtNativeDllmainReason = Module1.__scrt_native_dllmain_reason;
        // A reason of 0 or 1 returns false, and any larger value returns true.
        if (scrtNativeDllmainReason <= 1U)
            return false;
        return true;
    }
    [SecuritySafeCritical]
    internal static unsafe int DoNothing(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so there are two alternatives: un() with pj clear, or uo()
    /// with pq clear and the native start-up state still uninitialized. UninitializeDefaultDomain
    /// clears pj and pq, so this can return true again after shutdown.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization() => Module1.un() && !Module1.pj || Module1.uo() && !Module1.pq && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsUninitialization() => Module1.UninitializationNeeded;
    /// <summary>
    /// These helpers, through ResetPerAppDomainProgress, only assign flags and progress fields;
    /// none of them releases anything.
    /// </summary>
    internal static void ClearAppDomainRegistered() => Module1.AppDomainRegistered = 0U;
    internal static void ClearUninitializeGuard() => Module1.UninitializeGuard = 0;
    internal static void ClearStartupFlag() => Module1.StartupFlag = false;
    internal static void ResetVtablesProgress() => Module1.VtablesProgress = e.Progress.NotStarted;
    internal static void ResetNativeProgress() => Module1.NativeProgress = e.Progress.NotStarted;
    internal static void ResetPerProcessProgress() => Module1.PerProcessProgress = e.Progress.NotStarted;
    internal static void ResetPerAppDomainProgress() => Module1.PerAppDomainProgress = e.Progress.NotStarted;
    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(e.LanguageSupport* modulePointer)
    {
        // The handle text is set before the step, so a failure during the step can be reported
        // with this message through GetHandleText, as InitializeLanguageSupport does.
        Module1.SetHandleText((dp*)modulePointer, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        Module1.ur();
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(e.LanguageSupport* modulePointer)
    {
        Module1.SetHandleText((dp*)modulePointer, "The C++ module failed to load during registration for the unload events.\n");
        // DomainUnload does nothing until AppDomainRegistered is nonzero.
        Module1.RegisterModuleUninitializer(new EventHandler(Module1.DomainUnload));
    }
    [SecurityCritical]
    internal static void UninitializeAppDomain() => Module1._app_exit_callback();
    [SecurityCritical]
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        // The native runtime is only shut down if NativeStarted marks it as started. Resetting the
        // state afterwards lets start-up run again.
        Module1._exit_callback();
        Module1.pj = false;
        if (Module1.NativeStarted)
        {
            Module1._cexit();
            Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            Module1.NativeStarted = false;
        }
        Module1.pq = false;
        return 0;
    }
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void DomainUnload(object A_0, EventArgs A_1)
    {
        // Runs at most once: skipped unless AppDomainRegistered is set, and the exchange on
        // UninitializeGuard lets only the first caller through.
        if (Module1.AppDomainRegistered == 0U || Interlocked.Exchange(ref Module1.UninitializeGuard, 1) != 0)
            return;
        // Per-domain exit callbacks always run. Only the caller that brings AppDomainCount to zero
        // also runs vj(), and only after them.
        bool flag = Interlocked.Decrement(ref Module1.AppDomainCount) == 0;
        Module1.UninitializeAppDomain();
        if (!flag)
            return;
        Module1.vj();
    }
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void Cleanup(e.LanguageSupport* modulePointer, Exception innerException)
    {
        try
        {
            // Undoes the AppDomainCount increment made in InitializeLanguageSupport, in the same
            // order as DomainUnload.
            bool flag = Interlocked.Decrement(ref Module1.AppDomainCount) == 0;
            Module1.UninitializeAppDomain();
            if (!flag)
                return;
            Module1.vj();
        }
        catch (Exception ex)
        {
            // A failure during cleanup is wrapped together with the original load failure, so
            // neither exception is lost.
            Module1.ThrowNestedModuleLoadException(innerException, ex);
        }
    }
    [SecurityCritical]
    internal static unsafe e.LanguageSupport* ConstructLanguageSupport(e.LanguageSupport* modulePointer)
    {
        // Allocates the GCHandle whose value is kept in the first four bytes of the structure.
        // SetHandleText and GetHandleText depend on it, and DestroyLanguageSupport frees it.
        Module1.AllocateHandle((dp*)modulePointer);
        return modulePointer;
    }
    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(e.LanguageSupport* modulePointer) => Module1.FreeHandle((dp*)modulePointer);
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void InitializeLanguageSupport(e.LanguageSupport* modulePointer)
    {
        bool registered = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Module1.SetHandleText((dp*)modulePointer, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in the finally block of a constrained region, so it and the
            // setting of registered run as a unit. registered then tells the catch whether Cleanup
            // must undo the increment.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref Module1.AppDomainCount);
                registered = true;
            }
            Module1.vg(modulePointer);
        }
        catch (Exception ex)
        {
            // Cleanup is skipped when the increment never happened, so AppDomainCount is not
            // decremented below its earlier value.
            if (registered)
                Module1.Cleanup(modulePointer, ex);
            // The message is whatever text the last stage stored in the handle before it failed.
            Module1.ThrowModuleLoadException(Module1.GetHandleText((dp*)modulePointer), ex);
        }
    }
    [SecuritySafeCritical]
    internal static unsafe string GetHandleText(dp* handle)
    {
        // Takes the GCHandle value from the first four bytes and returns its target as a string; a
        // non-string target makes the cast throw.
        IntPtr target = new IntPtr(*(int*)handle);
        return (string)((GCHandle)target).Target;
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe dp* SetHandleText(
      dp* handle,
      string text)
    {
        IntPtr target = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)target;
        gcHandle.Target = text;
        return handle;
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(dp* handle)
    {
        IntPtr target = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)target;
        // The slot is zeroed after Free, so the structure no longer holds the freed handle value.
        gcHandle.Free();
        *(int*)handle = 0;
    }
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe dp* AllocateHandle(dp* handle)
    {
        // The handle starts with a null target; SetHandleText fills it later.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)handle = (int)intPtr;
        return handle;
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        // Returns a boxed GCHandle rebuilt from LockHandle, or null when none is stored.
        if (Module1.LockHandle != null)
        {
            IntPtr target = new IntPtr(Module1.LockHandle);
            return GCHandle.FromIntPtr(target);
        }
        return null;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetLockObject(object value)
    {
        // LockHandle is cleared before vv receives the new object.
        Module1.LockHandle = 0;
        Module1.vv(value);
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized() => Module1.GetLockObject() != null;
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockReference()
    {
        // The first reference creates the lock object and sets the count to 0, which the increment
        // then makes 1; later calls only increment.
        if (!Module1.IsLockInitialized())
        {
            Module1.SetLockObject(new object());
            Module1.LockReferenceCount = 0;
        }
        ++Module1.LockReferenceCount;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockReference()
    {
        // Each ReleaseLock pairs with an InitializeLock; the call that brings the count to 0 runs
        // vx().
        --Module1.LockReferenceCount;
        if (Module1.LockReferenceCount != 0)
            return;
        Module1.vx();
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock() => Monitor.Enter(Module1.GetLockObject());
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock() => Monitor.Exit(Module1.GetLockObject());
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        // Returns false without blocking when there is no lock object; _atexit_helper then skips
        // the append and returns -1.
        bool flag = false;
        if (Module1.IsLockInitialized())
        {
            Module1.EnterLock();
            flag = true;
        }
        return flag;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool flag = false;
        if (Module1.IsLockInitialized())
        {
            Module1.ExitLock();
            flag = true;
        }
        return flag;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        Module1.AddLockReference();
        // Reports whether the lock exists after adding a reference; _initatexit_m and
        // _initatexit_app_domain allocate their lists only when it does.
        return Module1.IsLockInitialized();
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock() => Module1.RemoveLockReference();
    [SecurityCritical]
    internal static unsafe int _atexit_helper(
      delegate*<void> func,
      uint* __pexit_list_size,
      delegate*<void>** __ponexitend_e,
      delegate*<void>** __ponexitbegin_e)
    {
        // Returns 0 only when func was appended; a null func, a missing lock or an out-of-memory
        // failure gives -1.
        if (func == null)
            return -1;
        delegate*<void> added = null;
        if (Module1.TryEnterLock())
        {
            try
            {
                try
                {
                    // The begin and end pointers are stored encoded; they are decoded here and
                    // re-encoded after the append.
                    delegate*<void>* voidPtr1 = (delegate*<void>*)Module1.DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* voidPtr2 = (delegate*<void>*)Module1.DecodePointer(*__ponexitend_e);
                    // num1 is the used size in bytes, and num1 >> 2 counts entries at four bytes
                    // each. The list grows when the used count reaches the capacity, for example
                    // 32 entries in a 32-entry list.
                    uint num1 = (uint)((byte*)voidPtr2 - (byte*)voidPtr1);
                    if ((uint)((int)*__pexit_list_size - 1) < num1 >> 2)
                    {
                        try
                        {
                            // The byte size doubles, but grows by at most 2048 bytes, and the
                            // capacity likewise grows by at most 512 entries. For example, 32
                            // entries (128 bytes) become 256 bytes and capacity 64.
                            uint num2 = *__pexit_list_size * 4U;
                            uint num3 = num2 < 2048U ? num2 : 2048U;
                            IntPtr reallocPtr = Marshal.ReAllocHGlobal(new IntPtr((void*)voidPtr1), new IntPtr((int)(num2 + num3)));
                            // ReAllocHGlobal may move the block, so the end pointer is rebuilt
                            // from the saved byte offset num1.
                            voidPtr2 = (delegate*<void>*)((byte*)reallocPtr.ToPointer() + (int)num1);
                            voidPtr1 = (delegate*<void>*)reallocPtr.ToPointer();
                            uint num4 = *__pexit_list_size;
                            uint num5 = 512U < num4 ? 512U : num4;
                            *__pexit_list_size = num4 + num5;
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the larger block is unavailable, this retries with room for just
                            // two more entries (8 bytes). If that also fails, the outer catch
                            // leaves added null and the stored pointers unchanged.
                            IntPtr reallocPtr = Marshal.ReAllocHGlobal(new IntPtr((void*)voidPtr1), new IntPtr((int)*__pexit_list_size * 4 + 8));
                            voidPtr2 = (delegate*<void>*)((byte*)reallocPtr.ToPointer() + (int)num1);
                            voidPtr1 = (delegate*<void>*)reallocPtr.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 2U;
                        }
                    }
                    *voidPtr2 = func;
                    // The entry goes at the old end, and the end advances by one. added is set
                    // only after the store, so the result reflects a completed append.
                    delegate*<void>* voidPtr3 = voidPtr2 + 1;
                    added = func;
                    *__ponexitbegin_e = (delegate*<void>*)Module1.EncodePointer((void*)voidPtr1);
                    *__ponexitend_e = (delegate*<void>*)Module1.EncodePointer((void*)voidPtr3);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released in a finally block, so any exception leaving the try still
                // releases it.
                Module1.TryExitLock();
            }
        }
        if (added != null)
            return 0;
        return -1;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        // Returns 1 only when the lock exists, whereas _initatexit_app_domain returns 1 in every
        // case.
        int num = 0;
        if (Module1.InitializeLock())
        {
            // 128 bytes hold 32 four-byte entries, matching the starting size of 32. Begin and end
            // start equal, which means an empty list.
            IntPtr pv = Marshal.AllocHGlobal(128);
            Module1.__onexitbegin_m = (delegate*<void>*)Module1.EncodePointer(pv.ToPointer());
            Module1.__onexitend_m = Module1.__onexitbegin_m;
            Module1.__exit_list_size_m = 32U;
            num = 1;
        }
        return num;
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (Module1.InitializeLock())
        {
            IntPtr pv = Marshal.AllocHGlobal(128);
            Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(pv.ToPointer());
            Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
            Module1.__exit_list_size_app_domain = 32U;
        }
        // Returns 1 even when no lock exists and no list was allocated.
        return 1;
    }
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle() => typeof(e.ThisModule).Module.ModuleHandle;
    /// <summary>
    /// The pointer value is treated as a metadata method token, resolved in this module and turned
    /// into its native entry point.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) => (delegate*<void*>)Module1.GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
}
