using log4net;
using JalvaTra.UserControls;
using P2FDataAccess;
using P2FModels;
using Print2Fax.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Print2Fax.ViewModels
{
    public class ImportAddressBookViewModel : BindableBase
    {
        readonly IEventAggregator _eventAggregator;
        private static ILog log = LogManager.GetLogger(typeof(ImportAddressBookViewModel));

        /// <summary>
        /// Anchor row for shift-range selection. It is passed by ref to GridViewHelpers, which
        /// reads and updates it between row clicks.
        /// </summary>
        private int startIndex = -1;
        private bool isSelectAllChecked;
        private List<object> shiftSelectionItems;
        private bool isSelectedSheet;
        private string selectedWorkSheet;
        private DataTable records;
        private List<string> worksheetNames;
        private ObservableCollection<Contact> contacts;
        private AddressBook selectedAddressBook;
        private ObservableCollection<object> selectedContacts;
        private string selectedAddressBookName;
        private ObservableCollection<AddressBook> addressBooks;

        public ImportAddressBookViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            Initialize();
            OnKeyPressed = RaiseOnKeyPressed;
        }

        /// <summary>
        /// Used to import the numbers.
        /// </summary>
        public DelegateCommand ImportNumbersCommand { get; set; }

        /// <summary>
        /// Used to cancel the import operation.
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Used to select either the Excel/CSV file to import.
        /// </summary>
        public DelegateCommand SelectFileCommand { get; set; }

        /// <summary>
        /// Used to Delete the selected Contact.
        /// </summary>
        public DelegateCommand DeleteKeyCommand { get; set; }

        /// <summary>
        /// Used to select a row when the check box is clicked in the grid.
        /// </summary>
        public DelegateCommand<GridViewRow> RowCheckCommand { get; set; }

        /// <summary>
        /// Used to know whether the select all check box is checked.
        /// </summary>
        public DelegateCommand<RadGridView> SelectAllCheckCommand { get; set; }

        /// <summary>
        /// Used to know if allow to import numbers based on selected contacts.
        /// </summary>
        public bool IsImportNumbers
        {
            get
            {
                // Import is allowed only while at least one contact is selected. A null collection
                // counts as none.
                if (SelectedContacts != null)
                {
                    if (SelectedContacts.Count > 0)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Used to know the select all check status.
        /// </summary>
        public bool IsSelectAllChecked
        {
            get { return isSelectAllChecked; }
            set { SetProperty(ref isSelectAllChecked, value); }
        }

        /// <summary>
        /// Used to hold the addresses.
        /// </summary>
        public DataTable Records
        {
            get { return records; }
            set
            {
                records = value;
            }
        }

        /// <summary>
        /// Used to know whether a sheet is selected.
        /// </summary>
        public bool IsSelectedSheet
        {
            get { return isSelectedSheet; }
            set { SetProperty(ref isSelectedSheet, value); }
        }

        private bool WorksheetGroupEnabled
        {
            get; set;
        }

        /// <summary>
        /// Used to bind the worksheet collection in UI.
        /// </summary>
        public List<string> WorksheetNames
        {
            get { return worksheetNames; }
            set { SetProperty(ref worksheetNames, value); }
        }

        /// <summary>
        /// Used to hold the selected worksheet name.
        /// </summary>
        public string SelectedWorkSheet
        {
            get { return selectedWorkSheet; }
            set
            {
                // The field is assigned before SetProperty is called, so SetProperty sees no
                // change and raises no PropertyChanged. BindWorksheetNames raises the notification
                // explicitly for this reason.
                selectedWorkSheet = value;
                SetProperty(ref selectedWorkSheet, value);
                // Every non-null assignment reloads the grid from the Excel file, even when the
                // same sheet is chosen again.
                if (value != null)
                {
                    BindExcelRecords();
                }
            }
        }

        /// <summary>
        /// Used to bind the contact collection in UI.
        /// </summary>
        public ObservableCollection<Contact> Contacts
        {
            get { return contacts; }
            set { SetProperty(ref contacts, value); }
        }

        /// <summary>
        /// To track the capture of selected AddressBook.
        /// </summary>
        public AddressBook SelectedAddressBook
        {
            get { return selectedAddressBook; }
            set
            {
                selectedAddressBook = value;
            }
        }

        /// <summary>
        /// To track the capture of selected AddressBook Name.
        /// </summary>
        public string SelectedAddressBookName
        {
            get { return selectedAddressBookName; }
            set
            {
                SetProperty(ref selectedAddressBookName, value);
            }
        }

        /// <summary>
        /// Used to bind the selected contact collection in UI.
        /// </summary>
        public ObservableCollection<object> SelectedContacts
        {
            get { return selectedContacts; }
            set { SetProperty(ref selectedContacts, value); }
        }

        /// <summary>
        /// Used to bind the address book collection in UI.
        /// </summary>
        public ObservableCollection<AddressBook> AddressBooks
        {
            get { return addressBooks; }
            set { SetProperty(ref addressBooks, value); }
        }

        /// <summary>
        /// Action to select all rows in the grid.
        /// </summary>
        public Action SelectAllRows { get; set; }

        /// <summary>
        /// Action to close the Import AddressBook window.
        /// </summary>
        public Action CloseWindow { get; set; }

        /// <summary>
        /// Action to show the file dialog.
        /// </summary>
        public Action ShowFileDialog { get; set; }

        /// <summary>
        /// Action to handle key pressed event.
        /// </summary>
        public Action<KeyEventArgs> OnKeyPressed { get; set; }

        /// <summary>
        /// Upon clicking the 'Select File' button, this function shall bind the 
        /// contacts in case of Excel/CSV files. 
        /// </summary>
        public void SelectFile()
        {
            try
            {
                log.DebugFormat(">>> {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
                log.InfoFormat("Selecting file.");
                // This calls ToString on SelectedPathName, so a null path throws here and is
                // reported by the catch below as an invalid file format.
                if (!string.IsNullOrEmpty(FolderBrowseUserControl.SelectedPathName.ToString()))
                {
                    log.InfoFormat("Importing addresses from file: {0}", FolderBrowseUserControl.SelectedPathName.ToString());
                    // The extension is matched in lower case, so ".XLSX" or ".CSV" is taken too.
                    switch (Path.GetExtension(FolderBrowseUserControl.SelectedPathName.ToString()).ToLowerInvariant())
                    {
                        case ".xls":
                        case ".xlsx":
                            log.DebugFormat("Document is excel, binding worksheet names");
                            BindWorksheetNames();
                            break;
                        case ".csv":
                        case ".txt":
                            log.DebugFormat("Document is csv, binding records");
                            BindCSVRecords();
                            break;
                        default:
                            log.WarnFormat("File type selected not supported. Extension must end in .xls, .xlsx, .txt, .csv");
                            Messages.ShowInformationMessage("File type selected not supported. Extension must end in .xls, .xlsx, .txt, .csv");
                            break;
                    }
                }
                else
                {
                    log.DebugFormat("No file selected, clearing bindings");
                }

            }
            catch (Exception ex)
            {
                string message = "Invalid file format :";
                log.Error(message, ex);
                Messages.ShowInformationMessage(message + ex.Message);
            }
            finally
            {
                log.DebugFormat("<<< {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        #region Methods
        /// <summary>
        /// Upon clicking the 'Import' button, this function shall initiate the import process
        /// in which the selected records shall be sent to the parent window.
        /// </summary>
        public void Import()
        {
            try
            {
                log.InfoFormat("Importing contacts.");
                // Records is checked here, but only the contacts in SelectedContacts are imported.
                if (Records == null || Records.Rows.Count == 0)
                {
                    log.InfoFormat("No contacts found.");
                    Messages.ShowInformationMessage("No records found to import");
                    return;
                }
               
                DataTable dtResult = P2FDataAccessService.GenerateNewAddressBookContacts("AddressBook");

                // Contacts built in BindGrid never set ID, so the ID column gets whatever
                // Contact's default is. Every item in SelectedContacts must be a Contact, or the
                // cast throws.
                foreach (Contact item in SelectedContacts)
                {
                    dtResult.Rows.Add(new object[] { item.ID, item.Name, item.Company, item.Faxnumber });
                }
                // The event is published only when something was selected, but the window closes
                // either way.
                if (dtResult.Rows.Count > 0)
                    _eventAggregator.GetEvent<ImportContactsEvent>().Publish(dtResult);
                if (CloseWindow != null)
                {
                    this.CloseWindow();
                }
            }
            catch (Exception ex)
            {
                log.Error("Import : ", ex);
            }
        }

        /// <summary>
        /// Binds the Data Grid with the records.
        /// </summary>
        public void BindCSVRecords()
        {
            try
            {
                log.InfoFormat("Getting contacts from CSV file.");
                AddressBookCSVReader csvReader = new AddressBookCSVReader(FolderBrowseUserControl.SelectedPathName.ToString());
                DataTable records = csvReader.GetRecords();
                Records = records;
                if (Records.Rows.Count == 0)
                {
                    log.Info("No contacts found.");
                    // An empty file is treated as an error, so the shared catch clears the grid
                    // and shows the message.
                    throw new Exception("No contacts found in the selected file");
                }
                BindGrid();
                // After a CSV import, the worksheet picker is reset so that a sheet left over from
                // an earlier Excel file cannot rebind.
                WorksheetNames = null;
                WorksheetGroupEnabled = false;
                IsSelectedSheet = false;
            }
            catch (Exception ex)
            {
                string message = "Invalid file format :";
                log.Error(message, ex);
                Contacts = null;
                Messages.ShowErrorMessage(message + ex.Message);
            }
        }

        private void BindGrid()
        {
            // An empty or missing table leaves Contacts as it was. The grid is rebuilt only when
            // there are rows.
            if (Records != null && Records.Rows.Count > 0)
            {
                log.InfoFormat("Updating the table with the contacts from file.");
                Contacts = new ObservableCollection<Contact>();
                // The source table must have "Name", "Company" and "Fax Number" columns. A missing
                // column throws and ends up in the caller's invalid-format handler.
                for (int i = 0; i < Records.Rows.Count; i++)
                {
                    Contacts.Add(new Contact
                    {
                        Name = Records.Rows[i]["Name"].ToString(),
                        Company = Records.Rows[i]["Company"].ToString(),
                        Faxnumber = Records.Rows[i]["Fax Number"].ToString()
                    });
                }
                // Every loaded contact starts out selected. SelectAllRows must be set by the view
                // before a file is loaded, or this call throws.
                SelectAllRows();
            }
        }

        /// <summary>
        /// Binds the Data Grid with the records.
        /// </summary>
        public void BindExcelRecords()
        {
            try
            {
                log.InfoFormat("Getting contacts from Excel file.");
                if (SelectedWorkSheet != null)
                {
                    ExcelReader excReader = new ExcelReader(FolderBrowseUserControl.SelectedPathName.ToString());
                    DataTable records = excReader.GetRecords(SelectedWorkSheet, true);
                    Records = records;
                    BindGrid();
                }
            }
            catch (Exception ex)
            {
                log.Error("Invalid file format :", ex);
                Contacts = null;
                Messages.ShowErrorMessage("Invalid file format :" + ex.Message);
            }
        }

        /// <summary>
        /// Upon selection of an Excel file, these worksheet names shall be 
        /// updated and bound to the UI.
        /// </summary>
        public void BindWorksheetNames()
        {
            try
            {
                log.InfoFormat("Updating the worksheet names.");
                // The list is cleared first, so a new file always replaces the sheet names from
                // the previous one.
                WorksheetNames = null;
                ExcelReader objExcelReader = new ExcelReader(FolderBrowseUserControl.SelectedPathName.ToString());
                List<string> worksheetNamesList = objExcelReader.WorksheetNames;
                WorksheetNames = worksheetNamesList;
                WorksheetGroupEnabled = true;
                IsSelectedSheet = true;
                if (WorksheetNames != null && WorksheetNames.Count > 0)
                {
                    // Selecting the first sheet triggers BindExcelRecords through the setter, so
                    // the grid fills without any action from the user.
                    SelectedWorkSheet = WorksheetNames[0];
                }
                // Raised explicitly because the SelectedWorkSheet setter does not notify the view
                // of the change.
                OnPropertyChanged("SelectedWorkSheet");
            }
            catch (Exception ex)
            {
                log.Error("Invalid file format :", ex);
                Messages.ShowErrorMessage("Invalid File Format.");
                IsSelectedSheet = false;
            }
        }

        /// <summary>
        /// Initializes the application, window elements & binds the commands.
        /// </summary>
        void Initialize()
        {
            try
            {
                log.InfoFormat("Initializing values.");
                ImportNumbersCommand = new DelegateCommand(RaiseImportNumbersCommand);
                CancelCommand = new DelegateCommand(RaiseCancelCommand);
                DeleteKeyCommand = new DelegateCommand(RaiseDeleteKeyCommand);
                SelectFileCommand = new DelegateCommand(RaiseSelectFileCommand);
                RowCheckCommand = new DelegateCommand<GridViewRow>(RaiseRowCheckCommand);
                SelectAllCheckCommand = new DelegateCommand<RadGridView>(RaiseSelectAllCheckCommand);
                // The handler is attached to this instance only. If SelectedContacts is later
                // replaced, IsImportNumbers stops updating when the selection changes.
                SelectedContacts = new ObservableCollection<object>();
                SelectedContacts.CollectionChanged += SelectedContacts_CollectionChanged;
                IsSelectedSheet = false;
                Contacts = new ObservableCollection<Contact>();
            }
            catch (Exception ex)
            {
                log.Error("Unknown error while initializing values.");
                log.Error("Error Info : ", ex);
            }
        }

        private void SelectedContacts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsImportNumbers");
        }

        private void ResetSelectAllCheck()
        {
            // This is true only when every contact is selected and the list is not empty, so an
            // empty grid, or none after a failed load, never shows select-all as checked.
            IsSelectAllChecked = Contacts != null && Contacts.Count > 0 && SelectedContacts.Count == Contacts.Count ? true : false;
        }
        #endregion

        #region Handle Commands
        /// <summary>
        /// Function that executes when the import numbers button is clicked.
        /// </summary>
        void RaiseImportNumbersCommand()
        {
            Import();
        }

        /// <summary>
        /// Function that executes when the cancel button is clicked.
        /// </summary>
        void RaiseCancelCommand()
        {
            if (this.CloseWindow != null)
            {
                this.CloseWindow();
            }
        }

        void RaiseDeleteKeyCommand()
        {
            // Delete only resyncs the select-all box. The grid itself is expected to have removed
            // the rows before this runs.
            ResetSelectAllCheck();
        }

        /// <summary>
        /// Function that executes when the select file link is clicked.
        /// </summary>
        void RaiseSelectFileCommand()
        {
            this.SelectFile();
        }

        void RaiseSelectAllCheckCommand(RadGridView gridView)
        {
            if (gridView != null)
                GridViewHelpers.ProcessSelectAllChecked(gridView, IsSelectAllChecked);
        }

        void RaiseRowCheckCommand(GridViewRow rowView)
        {
            try
            {
                if (rowView == null) return;
                log.InfoFormat("Initiating the process to select a contact.");
                RadGridView gridView = rowView.GridViewDataControl as RadGridView;
                if (gridView != null)
                    GridViewHelpers.ProcessRowChecked(gridView, rowView, Contacts, ref startIndex, ref shiftSelectionItems);
                ResetSelectAllCheck();
            }
            catch (Exception ex)
            {
                log.Error("RaiseRowCheckCommand : ", ex);
            }
        }

        void RaiseOnKeyPressed(KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (e.Key == Key.I)
                    {
                        //CTRL+I will do Import
                        Import();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.B)
                    {
                        //CTRL+B will open browse
                        if (ShowFileDialog != null)
                            ShowFileDialog();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("RaiseOnKeyPressed : ", ex);
            }
        }
        #endregion
    }
}
