using System;
using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
  /// <summary>
  /// Data source for plots that keeps a list of valid points (no NaN in X/Y or error entries),
  /// rebuilt on Lock only after a change or append.
  /// </summary>
  public abstract class PlotDataArray
  {
    int nReferences; // Number of active references average daa
    int nAppends; // How many times data array has appended
    bool dataChanged=true; // Flag when data in the data array has change
    int nChanges; // How many time the data in the data array has changed
    int[] indices; // Lists position in data array pos which are valid
    PlotData plotData; // Temporary storage of data when validating
    bool dataAppended; // Flag when data in data array was appended
    int nDataLastLock; // Number of data in data array when data array was locked the last time
    int nValidData; // Number of valid data in data array
    int nLocks;

    public abstract int getNumData();

    public abstract bool getDataAt(int pos,PlotData plotData);

    public abstract PlotDataType[] getDataTypes();

    /// <summary>
    /// validIndex must be below getNumValidData, and the list exists only after Lock while
    /// referenced; RemoveReference clears it.
    /// </summary>
    public virtual int getRealIndex(int validIndex)
    {
      return indices[validIndex];
    }

    public int getNumValidData()
    {
      return nValidData;
    }

    public bool getValidDataAt(int pos, PlotData plotData)
    {
      if (pos<0 || pos>=nValidData)
        throw new IndexOutOfRangeException("Tried to get data at index: "+pos);

      int realIndex=indices[pos];
      bool dataOk=getDataAt(realIndex,plotData);
      
      // A gap before this point, or skipped leading points, returns false so the caller can break
      // the line there even when the data itself is fine.
      if(pos>0)
      {
        // If the number of data points between this indice and the previous indice are greater
        // than one then false is returned indicating that that points are not continious.
        if(realIndex>indices[pos-1]+1)
          return false;
      }
      else
      {
        // If the real index is greater than zero then not all data points have been checked
        // and false is returned.
        if(realIndex>0)
          return false;
      }

      return dataOk;
    }

    protected PlotDataArray()
    {
    }
    
    protected void DataChanged()
    {
      nChanges++;
      dataChanged=true;
    }

    protected void DataAppended()
    {
      nAppends++;
      dataAppended=true;
    }

    void updateValidArrays()
    {
      // Only recalculate the list of valid indices it will not change the
      // data array has changed or appended.
      if(!dataAppended && !dataChanged)
        return;

      PlotDataType[] plotDataTypes=getDataTypes();
      if(plotData==null)
        plotData=new PlotData(plotDataTypes.Length);

      int nData=getNumData();
      // When only appended, the grown buffer is twice nData and keeps the valid indices found so
      // far; otherwise everything is rescanned, so a fresh array of nData is enough.
      if(indices==null || nData>indices.Length)
      { // Always start with twice the number of data to avoid reallocation.
        if(dataAppended && !dataChanged)
        {
          int[] newIndices=new int[nData*2];
          Array.Copy(indices,0,newIndices,0,nDataLastLock);
          indices=newIndices;
        }
        else
          indices=new int[nData];
      }

      int start=nDataLastLock;
      // Start with the first data (pos=0) and not nDataLastLock if data data array was not append
      // or if the number of data is less than the number of data when the data array was last locked.
      if(dataChanged || nData<nDataLastLock)
      {
        start=0;
        nValidData=0;
      }

      for(int i=start;i<nData;i++)
      {
        getDataAt(i,plotData);
        bool valid=true;
        for(int j=0;j<plotData.entries.Length;j++)
        {
          switch(plotDataTypes[j])
          {
            case PlotDataType.X:
            case PlotDataType.Y:
            case PlotDataType.X_ERROR:
            case PlotDataType.Y_ERROR:
            case PlotDataType.X_PLUS_ERROR:
            case PlotDataType.Y_PLUS_ERROR:
            case PlotDataType.X_MINUS_ERROR:
            case PlotDataType.Y_MINUS_ERROR:
              break;
            default:
              // Entries other than position and error data are skipped, so NaN there never makes a
              // point invalid.
              continue;
          }
          // Only check physical relevant data entries.

          if(double.IsNaN(plotData.entries[j].val))
          {
            valid=false;
            break;
          }
        }
        if(valid)
          indices[nValidData++]=i;
      }

      nDataLastLock=nData;
      dataAppended=false;
      dataChanged=false;
    }

    /// <summary>
    /// Locks nest; only the first lock calls doLock and refreshes the valid indices, and only the
    /// last unlock calls doUnlock.
    /// </summary>
    public void Lock()
    {
      if(nLocks==0)
      {
        doLock();
        updateValidArrays();
      }
      nLocks++;
    }

    public void Unlock()
    {
      nLocks--;
      if(nLocks==0)
        doUnlock();
      else if(nLocks<0)
        nLocks=0;
    }

    protected virtual void doLock()
    {
    }

    protected virtual void doUnlock()
    {
    }
    
    public virtual int getDataChanges()
    {
      return nChanges;
    }

    public virtual int getDataAppends()
    {
      return nAppends;
    }

    protected bool Active
    {
      get
      {
        return nReferences>0;
      }
    }

    protected virtual void OnActiveChanged(EventArgs e)
    {
    }

    /// <summary>
    /// The first reference marks data changed so the next Lock does a full rescan, since the list
    /// was dropped when unreferenced.
    /// </summary>
    public void AddReference()
    {
      nReferences++;
      if(nReferences==1)
      {
        dataChanged=true;
        OnActiveChanged(EventArgs.Empty);              
      }
    }

    public void RemoveReference()
    {
      nReferences--;
      if(nReferences==0)
      {
        indices=null;
        dataChanged=true;
        OnActiveChanged(EventArgs.Empty);
      }              
    }

    public virtual AbsTime GetTimeOrigin(PlotDataType plotDataType)
    {
      return AbsTime.Undefined;
    }
  }
}
