namespace Dornebex.Noah.Portable.NoahWebService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WebServiceClient : System.ServiceModel.DuplexClientBase<Dornebex.Noah.Portable.NoahWebService.IWebService>, Dornebex.Noah.Portable.NoahWebService.IWebService {

        public WebServiceClient(System.ServiceModel.InstanceContext callbackInstance) :
                base(callbackInstance) {
        }

        public WebServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) :
                base(callbackInstance, endpointConfigurationName) {
        }

        public WebServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }

        public WebServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }

        public WebServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public bool SaveTypeImprovement(Dornebex.Noah.Portable.NoahWebService.TypeImprovement typeImprovement) {
            return base.Channel.SaveTypeImprovement(typeImprovement);
        }
        
        public System.Guid[] ListTypesImprovement() {
            return base.Channel.ListTypesImprovement();
        }
        
        public bool CreateUserTempPassword(System.Guid id) {
            return base.Channel.CreateUserTempPassword(id);
        }
        
        public bool GetUserHasTempPassword(System.Guid id) {
            return base.Channel.GetUserHasTempPassword(id);
        }
        
        public bool LoginWithTempPassword(out Dornebex.Noah.Portable.NoahWebService.CompanyConfiguration.PasswordPolicyConfiguration passwordPolicy, out Dornebex.Noah.Portable.NoahWebService.CompanyConfiguration.PasswordPolicyConfiguration.ValidationFlags newPasswordValidation, System.Guid id, string tempPassword, string newPassword, bool onlyCheckTempPassword, bool onlyCheckPasswordPolicy) {
            return base.Channel.LoginWithTempPassword(out passwordPolicy, out newPasswordValidation, id, tempPassword, newPassword, onlyCheckTempPassword, onlyCheckPasswordPolicy);
        }
        
        public bool SendEmailCurrentTempPassword(System.Guid id) {
            return base.Channel.SendEmailCurrentTempPassword(id);
        }
        
        public bool DeleteUser(System.Guid id) {
            return base.Channel.DeleteUser(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.User GetCurrentUser() {
            return base.Channel.GetCurrentUser();
        }
        
        public byte[] GetUserPhoto(System.Guid idUser, int width, int height, int quality) {
            return base.Channel.GetUserPhoto(idUser, width, height, quality);
        }
        
        public System.Guid[] ListUsers(System.Nullable<bool> enabled) {
            return base.Channel.ListUsers(enabled);
        }

        public Dornebex.Noah.Portable.NoahWebService.User LoadUser(System.Guid id) {
            return base.Channel.LoadUser(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.User.Operativity LoadUserOperativity(System.Guid idUser) {
            return base.Channel.LoadUserOperativity(idUser);
        }
        
        public bool SaveUser(Dornebex.Noah.Portable.NoahWebService.User user) {
            return base.Channel.SaveUser(user);
        }
        
        public bool SaveUserOperativity(System.Guid idUser, Dornebex.Noah.Portable.NoahWebService.User.Operativity operativity) {
            return base.Channel.SaveUserOperativity(idUser, operativity);
        }
        
        public bool SetUserPhoto(System.Guid idUser, byte[] data) {
            return base.Channel.SetUserPhoto(idUser, data);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.SectorLabel LoadSectorLabel(System.Guid id) {
            return base.Channel.LoadSectorLabel(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.SectorPlantLine LoadSectorPlantLine(System.Guid id) {
            return base.Channel.LoadSectorPlantLine(id);
        }
        
        public System.Guid[] ListLands() {
            return base.Channel.ListLands();
        }
        
        public System.Guid[] ListPlots(System.Guid idLand) {
            return base.Channel.ListPlots(idLand);
        }
        
        public System.Guid[] ListSectors(System.Guid idPlot) {
            return base.Channel.ListSectors(idPlot);
        }
        
        public System.Guid[] ListSectorItems(System.Guid idSector, int version) {
            return base.Channel.ListSectorItems(idSector, version);
        }
        
        public bool SaveLand(Dornebex.Noah.Portable.NoahWebService.Land land) {
            return base.Channel.SaveLand(land);
        }
        
        public bool SavePlot(Dornebex.Noah.Portable.NoahWebService.Plot plot) {
            return base.Channel.SavePlot(plot);
        }
        
        public bool SaveSector(Dornebex.Noah.Portable.NoahWebService.Sector sector) {
            return base.Channel.SaveSector(sector);
        }
        
        public bool SaveSectorArea(out System.Guid idSectorItem, Dornebex.Noah.Portable.NoahWebService.SectorArea sectorArea) {
            return base.Channel.SaveSectorArea(out idSectorItem, sectorArea);
        }
        
        public bool SaveSectorItem(out System.Guid idSectorItem, Dornebex.Noah.Portable.NoahWebService.SectorItem sectorItem) {
            return base.Channel.SaveSectorItem(out idSectorItem, sectorItem);
        }
        
        public bool SaveSectorLabel(out System.Guid idSectorItem, Dornebex.Noah.Portable.NoahWebService.SectorLabel sectorLabel) {
            return base.Channel.SaveSectorLabel(out idSectorItem, sectorLabel);
        }
        
        public bool SaveSectorPlantLine(out System.Guid idSectorItem, Dornebex.Noah.Portable.NoahWebService.SectorPlantLine sectorPlantLine) {
            return base.Channel.SaveSectorPlantLine(out idSectorItem, sectorPlantLine);
        }
        
        public bool DeleteMessage(System.Guid id) {
            return base.Channel.DeleteMessage(id);
        }
        
        public System.Guid[] ListMessages(out int totalRows, System.Guid idParent, int page, int numRows) {
            return base.Channel.ListMessages(out totalRows, idParent, page, numRows);
        }
        
        public System.Guid[] ListMessageDestinations(System.Guid idMessage) {
            return base.Channel.ListMessageDestinations(idMessage);
        }
        
        public System.Guid[] ListScopeMessages(System.Guid idParent) {
            return base.Channel.ListScopeMessages(idParent);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Message LoadMessage(out int numResponses, System.Guid id) {
            return base.Channel.LoadMessage(out numResponses, id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.MessageDestination LoadMessageDestination(System.Guid idMessage, System.Guid idDestination) {
            return base.Channel.LoadMessageDestination(idMessage, idDestination);
        }
        
        public bool SaveMessage(Dornebex.Noah.Portable.NoahWebService.Message message) {
            return base.Channel.SaveMessage(message);
        }
        
        public bool SaveMessageDestination(Dornebex.Noah.Portable.NoahWebService.MessageDestination messageDestination) {
            return base.Channel.SaveMessageDestination(messageDestination);
        }
        
        public string[] CreatePackageEnvelopeCodes(out string regularExpression, System.Guid idPackage, int codes, int seeds, bool commit) {
            return base.Channel.CreatePackageEnvelopeCodes(out regularExpression, idPackage, codes, seeds, commit);
        }
        
        public bool DeletePackage(System.Guid id) {
            return base.Channel.DeletePackage(id);
        }
        
        public bool DeletePackageExtraction(System.Guid id) {
            return base.Channel.DeletePackageExtraction(id);
        }
        
        public System.Guid GetIdInvoiceFromIdPackageExtraction(System.Guid idPackageExtraction) {
            return base.Channel.GetIdInvoiceFromIdPackageExtraction(idPackageExtraction);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListPackages(Dornebex.Noah.Portable.NoahWebService.PackageFilter filter) {
            return base.Channel.ListPackages(filter);
        }
        
        public System.Guid[] ListPackageExtraction(System.Guid idPackage) {
            return base.Channel.ListPackageExtraction(idPackage);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListPackageExtractionsAdvanced(Dornebex.Noah.Portable.NoahWebService.PackageExtractionsFilter filter) {
            return base.Channel.ListPackageExtractionsAdvanced(filter);
        }
        
        public System.Guid[] ListPackageExtractionByAccession(System.Guid idAccession) {
            return base.Channel.ListPackageExtractionByAccession(idAccession);
        }
        
        public System.Guid[] ListPackageExtractionByEntry(System.Guid idEntry) {
            return base.Channel.ListPackageExtractionByEntry(idEntry);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Package LoadPackage(System.Guid id) {
            return base.Channel.LoadPackage(id);
        }
        
        public System.Tuple<Dornebex.Noah.Portable.NoahWebService.Package,Dornebex.Noah.Portable.NoahWebService.PackageInfo>[] LoadPackages(System.Guid[] ids, bool includeInfo, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.LoadPackages(ids, includeInfo, cancelSignal);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Package LoadPackageByCode(string code) {
            return base.Channel.LoadPackageByCode(code);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PackageExtraction LoadPackageExtraction(System.Guid id) {
            return base.Channel.LoadPackageExtraction(id);
        }
        
        public System.Tuple<Dornebex.Noah.Portable.NoahWebService.PackageExtraction[],Dornebex.Noah.Portable.NoahWebService.PackageExtractionInfo[]> LoadPackageExtractionsMultipleWithInfo(System.Guid[] idPackageExtractions, bool ignoreData, bool ignoreInfo) {
            return base.Channel.LoadPackageExtractionsMultipleWithInfo(idPackageExtractions, ignoreData, ignoreInfo);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PackageInfo LoadPackageInfo(System.Guid idPackage, System.Nullable<System.DateTime> stockDate) {
            return base.Channel.LoadPackageInfo(idPackage, stockDate);
        }

        public bool SavePackage(out int code, Dornebex.Noah.Portable.NoahWebService.Package package) {
            return base.Channel.SavePackage(out code, package);
        }
        
        public bool SavePackageExtraction(Dornebex.Noah.Portable.NoahWebService.PackageExtraction packageExtraction) {
            return base.Channel.SavePackageExtraction(packageExtraction);
        }
        
        public bool MovePackageSeeds(Dornebex.Noah.Portable.NoahWebService.Package source, Dornebex.Noah.Portable.NoahWebService.Package target, int seeds) {
            return base.Channel.MovePackageSeeds(source, target, seeds);
        }
        
        public bool DeleteProvider(System.Guid id) {
            return base.Channel.DeleteProvider(id);
        }
        
        public System.Guid[] ListProviders() {
            return base.Channel.ListProviders();
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Provider LoadProvider(System.Guid id) {
            return base.Channel.LoadProvider(id);
        }
        
        public bool SaveProvider(Dornebex.Noah.Portable.NoahWebService.Provider id) {
            return base.Channel.SaveProvider(id);
        }

        public bool DeleteTaskUser(System.Guid idTask, System.Guid idUser) {
            return base.Channel.DeleteTaskUser(idTask, idUser);
        }

        public System.Guid[] ListTasks(System.DateTime fromDate, System.DateTime toDate, Dornebex.Noah.Portable.NoahWebService.TaskState state, string title, string message, System.Nullable<System.Guid> idCreatedBy) {
            return base.Channel.ListTasks(fromDate, toDate, state, title, message, idCreatedBy);
        }

        public System.Guid[] ListTaskChanges(System.Guid idTask) {
            return base.Channel.ListTaskChanges(idTask);
        }

        public System.Guid[] ListTaskUsers(System.Guid idTask) {
            return base.Channel.ListTaskUsers(idTask);
        }

        public Dornebex.Noah.Portable.NoahWebService.Task LoadTask(System.Guid id) {
            return base.Channel.LoadTask(id);
        }

        public Dornebex.Noah.Portable.NoahWebService.TaskChange LoadTaskChange(System.Guid id) {
            return base.Channel.LoadTaskChange(id);
        }

        public Dornebex.Noah.Portable.NoahWebService.TaskUser LoadTaskUser(System.Guid idTask, System.Guid idUser) {
            return base.Channel.LoadTaskUser(idTask, idUser);
        }

        public bool SaveTask(Dornebex.Noah.Portable.NoahWebService.Task task) {
            return base.Channel.SaveTask(task);
        }

        public bool SaveTaskChange(Dornebex.Noah.Portable.NoahWebService.TaskChange taskChange) {
            return base.Channel.SaveTaskChange(taskChange);
        }

        public bool SaveTaskFull(Dornebex.Noah.Portable.NoahWebService.Task task, Dornebex.Noah.Portable.NoahWebService.TaskUser[] users) {
            return base.Channel.SaveTaskFull(task, users);
        }

        public bool SaveTaskUser(Dornebex.Noah.Portable.NoahWebService.TaskUser taskUser) {
            return base.Channel.SaveTaskUser(taskUser);
        }
        
        public bool SetTaskLastRead(System.Guid idTask, System.DateTime lastRead) {
            return base.Channel.SetTaskLastRead(idTask, lastRead);
        }
        
        public bool DeleteTypeBacteria(System.Guid id) {
            return base.Channel.DeleteTypeBacteria(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeBacteria LoadTypeBacteria(System.Guid id) {
            return base.Channel.LoadTypeBacteria(id);
        }
        
        public bool SaveTypeBacteria(Dornebex.Noah.Portable.NoahWebService.TypeBacteria typeBacteria) {
            return base.Channel.SaveTypeBacteria(typeBacteria);
        }
        
        public System.Guid[] ListTypesBacteria() {
            return base.Channel.ListTypesBacteria();
        }
        
        public bool DeleteTypeCleaningMethod(System.Guid id) {
            return base.Channel.DeleteTypeCleaningMethod(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeCleaningMethod LoadTypeCleaningMethod(System.Guid id) {
            return base.Channel.LoadTypeCleaningMethod(id);
        }
        
        public bool SaveTypeCleaningMethod(Dornebex.Noah.Portable.NoahWebService.TypeCleaningMethod typeCleaningMethod) {
            return base.Channel.SaveTypeCleaningMethod(typeCleaningMethod);
        }
        
        public System.Guid[] ListTypesCleaningMethod() {
            return base.Channel.ListTypesCleaningMethod();
        }
        
        public bool DeleteTypeDamp(System.Guid id) {
            return base.Channel.DeleteTypeDamp(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeDamp LoadTypeDamp(System.Guid id) {
            return base.Channel.LoadTypeDamp(id);
        }
        
        public bool SaveTypeDamp(Dornebex.Noah.Portable.NoahWebService.TypeDamp typeDamp) {
            return base.Channel.SaveTypeDamp(typeDamp);
        }
        
        public System.Guid[] ListTypesDamp() {
            return base.Channel.ListTypesDamp();
        }
        
        public bool DeleteTypeDisease(System.Guid id) {
            return base.Channel.DeleteTypeDisease(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeDisease LoadTypeDisease(System.Guid id) {
            return base.Channel.LoadTypeDisease(id);
        }
        
        public bool SaveTypeDisease(Dornebex.Noah.Portable.NoahWebService.TypeDisease typeDisease) {
            return base.Channel.SaveTypeDisease(typeDisease);
        }
        
        public System.Guid[] ListTypesDisease() {
            return base.Channel.ListTypesDisease();
        }
        
        public bool DeleteTypeDrying(System.Guid id) {
            return base.Channel.DeleteTypeDrying(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeDrying LoadTypeDrying(System.Guid id) {
            return base.Channel.LoadTypeDrying(id);
        }
        
        public bool SaveTypeDrying(Dornebex.Noah.Portable.NoahWebService.TypeDrying typeDrying) {
            return base.Channel.SaveTypeDrying(typeDrying);
        }
        
        public System.Guid[] ListTypesDrying() {
            return base.Channel.ListTypesDrying();
        }
        
        public bool DeleteTypeExtractionMethod(System.Guid id) {
            return base.Channel.DeleteTypeExtractionMethod(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeExtractionMethod LoadTypeExtractionMethod(System.Guid id) {
            return base.Channel.LoadTypeExtractionMethod(id);
        }
        
        public bool SaveTypeExtractionMethod(Dornebex.Noah.Portable.NoahWebService.TypeExtractionMethod typeExtractionMethod) {
            return base.Channel.SaveTypeExtractionMethod(typeExtractionMethod);
        }
        
        public System.Guid[] ListTypesExtractionMethod() {
            return base.Channel.ListTypesExtractionMethod();
        }
        
        public bool DeleteTypeFungus(System.Guid id) {
            return base.Channel.DeleteTypeFungus(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeFungus LoadTypeFungus(System.Guid id) {
            return base.Channel.LoadTypeFungus(id);
        }
        
        public bool SaveTypeFungus(Dornebex.Noah.Portable.NoahWebService.TypeFungus typeFungus) {
            return base.Channel.SaveTypeFungus(typeFungus);
        }
        
        public System.Guid[] ListTypesFungus() {
            return base.Channel.ListTypesFungus();
        }
        
        public bool DeleteTypeGenus(System.Guid id) {
            return base.Channel.DeleteTypeGenus(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeGenus LoadTypeGenus(System.Guid id) {
            return base.Channel.LoadTypeGenus(id);
        }
        
        public bool SaveTypeGenus(Dornebex.Noah.Portable.NoahWebService.TypeGenus typeGenus) {
            return base.Channel.SaveTypeGenus(typeGenus);
        }
        
        public System.Guid[] ListTypesGenus() {
            return base.Channel.ListTypesGenus();
        }
        
        public bool DeleteTypeHealthMethod(System.Guid id) {
            return base.Channel.DeleteTypeHealthMethod(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeHealthMethod LoadTypeHealthMethod(System.Guid id) {
            return base.Channel.LoadTypeHealthMethod(id);
        }
        
        public bool SaveTypeHealthMethod(Dornebex.Noah.Portable.NoahWebService.TypeHealthMethod typeHealthMethod) {
            return base.Channel.SaveTypeHealthMethod(typeHealthMethod);
        }
        
        public System.Guid[] ListTypesHealthMethod() {
            return base.Channel.ListTypesHealthMethod();
        }
        
        public bool DeleteTypeInsect(System.Guid id) {
            return base.Channel.DeleteTypeInsect(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeInsect LoadTypeInsect(System.Guid id) {
            return base.Channel.LoadTypeInsect(id);
        }
        
        public bool SaveTypeInsect(Dornebex.Noah.Portable.NoahWebService.TypeInsect typeInsect) {
            return base.Channel.SaveTypeInsect(typeInsect);
        }
        
        public System.Guid[] ListTypesInsects() {
            return base.Channel.ListTypesInsects();
        }
        
        public bool DeleteTypePlantPart(System.Guid id) {
            return base.Channel.DeleteTypePlantPart(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypePlantPart LoadTypePlantPart(System.Guid id) {
            return base.Channel.LoadTypePlantPart(id);
        }
        
        public bool SaveTypePlantPart(Dornebex.Noah.Portable.NoahWebService.TypePlantPart typePlantPart) {
            return base.Channel.SaveTypePlantPart(typePlantPart);
        }
        
        public System.Guid[] ListTypesPlantPart() {
            return base.Channel.ListTypesPlantPart();
        }
        
        public bool DeleteTypePackaging(System.Guid id) {
            return base.Channel.DeleteTypePackaging(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypePackaging LoadTypePackaging(System.Guid id) {
            return base.Channel.LoadTypePackaging(id);
        }
        
        public bool SaveTypePackaging(Dornebex.Noah.Portable.NoahWebService.TypePackaging typePackaging) {
            return base.Channel.SaveTypePackaging(typePackaging);
        }
        
        public System.Guid[] ListTypesPackaging() {
            return base.Channel.ListTypesPackaging();
        }
        
        public bool DeleteTypeProvider(System.Guid id) {
            return base.Channel.DeleteTypeProvider(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeProvider LoadTypeProvider(System.Guid id) {
            return base.Channel.LoadTypeProvider(id);
        }
        
        public bool SaveTypeProvider(Dornebex.Noah.Portable.NoahWebService.TypeProvider typeProvider) {
            return base.Channel.SaveTypeProvider(typeProvider);
        }
        
        public System.Guid[] ListTypesProvider() {
            return base.Channel.ListTypesProvider();
        }
        
        public bool DeleteTypeScale(System.Guid id) {
            return base.Channel.DeleteTypeScale(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeScale LoadTypeScale(System.Guid id) {
            return base.Channel.LoadTypeScale(id);
        }
        
        public bool SaveTypeScale(Dornebex.Noah.Portable.NoahWebService.TypeScale typeScale) {
            return base.Channel.SaveTypeScale(typeScale);
        }
        
        public System.Guid[] ListTypesScale() {
            return base.Channel.ListTypesScale();
        }
        
        public bool DeleteTypeSpecies(System.Guid idSpecies) {
            return base.Channel.DeleteTypeSpecies(idSpecies);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeSpecies LoadTypeSpecies(System.Guid idSpecies) {
            return base.Channel.LoadTypeSpecies(idSpecies);
        }
        
        public System.Tuple<Dornebex.Noah.Portable.NoahWebService.TypeGenus[],Dornebex.Noah.Portable.NoahWebService.TypeSpecies[],Dornebex.Noah.Portable.NoahWebService.TypeSubspecies[],Dornebex.Noah.Portable.NoahWebService.TypeSubsubspecies[]> LoadTypeSpeciesMultiple(System.Guid idGenus, System.Guid idSpecies, System.Guid idSubspecies, System.Guid idSubsubspecies, bool ignoreGenus, bool ignoreSpecies, bool ignoreSubspecies, bool ignoreSubsubspecies) {
            return base.Channel.LoadTypeSpeciesMultiple(idGenus, idSpecies, idSubspecies, idSubsubspecies, ignoreGenus, ignoreSpecies, ignoreSubspecies, ignoreSubsubspecies);
        }

        public bool SaveTypeSpecies(Dornebex.Noah.Portable.NoahWebService.TypeSpecies typeSpecies) {
            return base.Channel.SaveTypeSpecies(typeSpecies);
        }
        
        public System.Guid[] ListTypesSpecies(System.Guid idGenus) {
            return base.Channel.ListTypesSpecies(idGenus);
        }
        
        public System.Guid[] ListTypesSpeciesPathogens(System.Guid idSpecies) {
            return base.Channel.ListTypesSpeciesPathogens(idSpecies);
        }
        
        public System.Nullable<decimal> GetEntriesMedianSeedCount(System.Guid idSpecies) {
            return base.Channel.GetEntriesMedianSeedCount(idSpecies);
        }
        
        public bool DeleteTypeThreshingMethod(System.Guid id) {
            return base.Channel.DeleteTypeThreshingMethod(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeThreshingMethod LoadTypeThreshingMethod(System.Guid id) {
            return base.Channel.LoadTypeThreshingMethod(id);
        }
        
        public bool SaveTypeThreshingMethod(Dornebex.Noah.Portable.NoahWebService.TypeThreshingMethod typeThreshingMethod) {
            return base.Channel.SaveTypeThreshingMethod(typeThreshingMethod);
        }
        
        public System.Guid[] ListTypesThreshingMethod() {
            return base.Channel.ListTypesThreshingMethod();
        }
        
        public bool DeleteTypeTray(System.Guid id) {
            return base.Channel.DeleteTypeTray(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeTray LoadTypeTray(System.Guid id) {
            return base.Channel.LoadTypeTray(id);
        }
        
        public bool SaveTypeTray(Dornebex.Noah.Portable.NoahWebService.TypeTray typeTray) {
            return base.Channel.SaveTypeTray(typeTray);
        }
        
        public System.Guid[] ListTypesTray() {
            return base.Channel.ListTypesTray();
        }
        
        public bool DeleteTypeImprovement(System.Guid id) {
            return base.Channel.DeleteTypeImprovement(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeImprovement LoadTypeImprovement(System.Guid id) {
            return base.Channel.LoadTypeImprovement(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeCollection LoadTypeCollection(System.Guid id) {
            return base.Channel.LoadTypeCollection(id);
        }
        
        public bool SaveTypeCollection(Dornebex.Noah.Portable.NoahWebService.TypeCollection typeCollection) {
            return base.Channel.SaveTypeCollection(typeCollection);
        }
        
        public System.Guid[] ListTypesCollection() {
            return base.Channel.ListTypesCollection();
        }
        
        public System.Guid[] ListPalette() {
            return base.Channel.ListPalette();
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Palette LoadPalette(System.Guid id) {
            return base.Channel.LoadPalette(id);
        }
        
        public System.Tuple<System.Guid,string>[] ListAccessionsOriginsSorted(System.Guid[] idsAccession) {
            return base.Channel.ListAccessionsOriginsSorted(idsAccession);
        }

        public bool EqualsAccessions(out System.Nullable<decimal> dataPercent, System.Guid idAccessionA, System.Guid idAccessionB) {
            return base.Channel.EqualsAccessions(out dataPercent, idAccessionA, idAccessionB);
        }

        public string[] CalculateEqualityRelativesLabel(System.Guid[] idsAccessions) {
            return base.Channel.CalculateEqualityRelativesLabel(idsAccessions);
        }
        
        public string[] CalculateEqualitySiblingsLabel(System.Guid[] idsAccessions) {
            return base.Channel.CalculateEqualitySiblingsLabel(idsAccessions);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionFilial CalculateFilial(System.Guid id) {
            return base.Channel.CalculateFilial(id);
        }

        public void CancelCommand(System.Guid cancelSignal) {
            base.Channel.CancelCommand(cancelSignal);
        }
        
        public System.Guid CreateAccessionRootDirectory(System.Guid idAccession) {
            return base.Channel.CreateAccessionRootDirectory(idAccession);
        }
        
        public System.Guid CreateAccessionRootImageGallery(System.Guid idAccession) {
            return base.Channel.CreateAccessionRootImageGallery(idAccession);
        }
        
        public bool DeleteAccession(System.Guid id) {
            return base.Channel.DeleteAccession(id);
        }
        
        public bool DeleteAccessionRootImageGallery(System.Guid idAccession) {
            return base.Channel.DeleteAccessionRootImageGallery(idAccession);
        }
        
        public bool DeletePedigree(System.Guid id) {
            return base.Channel.DeletePedigree(id);
        }
        
        public System.Guid GetAccessionId(string code) {
            return base.Channel.GetAccessionId(code);
        }
        
        public System.Nullable<System.Guid>[] GetAccessionIds(string[] codes) {
            return base.Channel.GetAccessionIds(codes);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListAccessions(Dornebex.Noah.Portable.NoahWebService.AccessionFilter filter) {
            return base.Channel.ListAccessions(filter);
        }
        
        public System.Guid[] ListAccessionChildren(out string[] codes, System.Guid idAccession, bool getCodes) {
            return base.Channel.ListAccessionChildren(out codes, idAccession, getCodes);
        }
        
        public System.Guid[] ListAccessionAncestorsCrosses(System.Guid idAccession) {
            return base.Channel.ListAccessionAncestorsCrosses(idAccession);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionOrigin[] ListAccessionOrigins(System.Guid idAccession) {
            return base.Channel.ListAccessionOrigins(idAccession);
        }
        
        public System.Tuple<System.Tuple<string,string>[],System.Guid>[] ListAccessionRelatedDirectories(System.Guid idAccession, bool includeEmptyDirectories, bool includeResearchPlants, bool includeResearchSelection, bool includeFromSameAccession, bool includeToSameAccession) {
            return base.Channel.ListAccessionRelatedDirectories(idAccession, includeEmptyDirectories, includeResearchPlants, includeResearchSelection, includeFromSameAccession, includeToSameAccession);
        }
        
        public System.Guid[] ListAccessionBusinessStates(System.Guid idAccession) {
            return base.Channel.ListAccessionBusinessStates(idAccession);
        }
        
        public System.Guid[] ListAccessionBusinessStateTargets(System.Guid idBusinessState) {
            return base.Channel.ListAccessionBusinessStateTargets(idBusinessState);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Accession LoadAccession(System.Guid id) {
            return base.Channel.LoadAccession(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Accession[] LoadAccessions(System.Guid[] ids, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.LoadAccessions(ids, cancelSignal);
        }
        
        public string[] LoadAccessionCodes(System.Guid[] ids, bool anyUser, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.LoadAccessionCodes(ids, anyUser, idCancelSignal);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Accession LoadAccessionByCode(string code) {
            return base.Channel.LoadAccessionByCode(code);
        }
        
        public System.Nullable<System.Guid> LoadIdAccessionByCode(string code) {
            return base.Channel.LoadIdAccessionByCode(code);
        }
        
        public System.Nullable<System.Guid> LoadIdAccessionByUniqueSubstringCode(string code) {
            return base.Channel.LoadIdAccessionByUniqueSubstringCode(code);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionInfo LoadAccessionInfo(System.Guid id, System.Nullable<System.DateTime> stockDate) {
            return base.Channel.LoadAccessionInfo(id, stockDate);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionPedigreeInfo LoadAccessionPedigreeInfo(System.Guid id) {
            return base.Channel.LoadAccessionPedigreeInfo(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionPedigreeInfo[] LoadAccessionPedigreeInfoMultiple(System.Guid[] ids, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.LoadAccessionPedigreeInfoMultiple(ids, idCancelSignal);
        }
        
        public System.Tuple<System.Guid,Dornebex.Noah.Portable.NoahWebService.AccessionOrigin[]>[] LoadAccessionOriginsMultiple(System.Guid[] ids, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.LoadAccessionOriginsMultiple(ids, idCancelSignal);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Pedigree LoadPedigree(System.Guid id) {
            return base.Channel.LoadPedigree(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Accession SaveAccession(Dornebex.Noah.Portable.NoahWebService.Accession accession) {
            return base.Channel.SaveAccession(accession);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Accession SaveAccessionFull(Dornebex.Noah.Portable.NoahWebService.Accession accession, Dornebex.Noah.Portable.NoahWebService.Pedigree pedigree, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.SaveAccessionFull(accession, pedigree, cancelSignal);
        }
        
        public bool SavePedigree(Dornebex.Noah.Portable.NoahWebService.Pedigree pedigree) {
            return base.Channel.SavePedigree(pedigree);
        }

        public bool SameAccessionCopy(out System.Guid idErrorAccession, out string errorMessage, Dornebex.Noah.Portable.NoahWebService.SameAccessionCopyTask task) {
            return base.Channel.SameAccessionCopy(out idErrorAccession, out errorMessage, task);
        }

        public Dornebex.Noah.Portable.NoahWebService.AccessionCrossesResult FindAccessionCrosses(Dornebex.Noah.Portable.NoahWebService.AccessionCrossesFilter filter) {
            return base.Channel.FindAccessionCrosses(filter);
        }
        
        public string[] ListAccessionsCodeStartsWith(out int total, System.Nullable<System.Guid> idSpecies, System.Guid[] idsAreas, string startsWith, int limit) {
            return base.Channel.ListAccessionsCodeStartsWith(out total, idSpecies, idsAreas, startsWith, limit);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionEvent[] GetAccessionEvents(System.Guid idAccession, Dornebex.Noah.Portable.NoahWebService.AccessionEventType[] filter) {
            return base.Channel.GetAccessionEvents(idAccession, filter);
        }

        public bool HybridCrossExistsInDB(System.Guid idFemaleAccession, System.Guid idMaleAccession) {
            return base.Channel.HybridCrossExistsInDB(idFemaleAccession, idMaleAccession);
        }

        public System.Guid[] ListAccessionEntries(System.Guid idAccession) {
            return base.Channel.ListAccessionEntries(idAccession);
        }
        
        public System.Guid[] ListAccessionsCopyOf(System.Guid idAccession) {
            return base.Channel.ListAccessionsCopyOf(idAccession);
        }
        
        public bool DeleteCompany(System.Guid id) {
            return base.Channel.DeleteCompany(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Company LoadCompany(System.Guid id) {
            return base.Channel.LoadCompany(id);
        }
        
        public bool SaveCompany(Dornebex.Noah.Portable.NoahWebService.Company company) {
            return base.Channel.SaveCompany(company);
        }
        
        public bool SaveDataDefinitionProfiles(Dornebex.Noah.Portable.NoahWebService.DataDefinitionProfiles dataDefinitionProfiles) {
            return base.Channel.SaveDataDefinitionProfiles(dataDefinitionProfiles);
        }

        public Dornebex.Noah.Portable.NoahWebService.DataValueMultiple GetDataValueMultiple(Dornebex.Noah.Portable.NoahWebService.DataValueMultipleQuery[] query) {
            return base.Channel.GetDataValueMultiple(query);
        }

        public bool GetDataBitValue(System.Guid id) {
            return base.Channel.GetDataBitValue(id);
        }
        
        public System.Guid GetDataBitId(bool value) {
            return base.Channel.GetDataBitId(value);
        }
        
        public decimal GetDataDecimalValue(System.Guid id) {
            return base.Channel.GetDataDecimalValue(id);
        }
        
        public System.Guid GetDataDecimalId(decimal value) {
            return base.Channel.GetDataDecimalId(value);
        }
        
        public long GetDataIntValue(System.Guid id) {
            return base.Channel.GetDataIntValue(id);
        }
        
        public System.Guid GetDataIntId(long value) {
            return base.Channel.GetDataIntId(value);
        }
        
        public string GetDataStringValue(System.Guid id) {
            return base.Channel.GetDataStringValue(id);
        }
        
        public System.Guid GetDataStringId(string value) {
            return base.Channel.GetDataStringId(value);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DataFileValue LoadDataFileValue(System.Guid id) {
            return base.Channel.LoadDataFileValue(id);
        }

        public byte[] LoadDataFileValueData(out int totalLength, System.Guid id, System.Nullable<int> offset, System.Nullable<int> length) {
            return base.Channel.LoadDataFileValueData(out totalLength, id, offset, length);
        }

        public bool SaveDataFileValue(Dornebex.Noah.Portable.NoahWebService.DataFileValue value, byte[] data) {
            return base.Channel.SaveDataFileValue(value, data);
        }
        
        public bool ChangeGroupDataDefinition(System.Guid idDataDefinition, System.Guid idNewDataGroup) {
            return base.Channel.ChangeGroupDataDefinition(idDataDefinition, idNewDataGroup);
        }
        
        public bool DeleteCompanyData(System.Guid idDataDefinition) {
            return base.Channel.DeleteCompanyData(idDataDefinition);
        }
        
        public bool DeleteDataGroup(System.Guid id) {
            return base.Channel.DeleteDataGroup(id);
        }
        
        public bool DeleteDataDefinition(System.Guid id, bool force) {
            return base.Channel.DeleteDataDefinition(id, force);
        }
        
        public bool DeleteDataEnumValue(System.Guid id) {
            return base.Channel.DeleteDataEnumValue(id);
        }
        
        public bool DeleteDataEnumValues(Dornebex.Noah.Portable.NoahWebService.DataDefinition dataDefinition) {
            return base.Channel.DeleteDataEnumValues(dataDefinition);
        }
        
        public bool DeleteDominanceRule(System.Guid id) {
            return base.Channel.DeleteDominanceRule(id);
        }
        
        public System.Guid[] ListDataDefinition(System.Guid idDataGroup, bool includeDisabled) {
            return base.Channel.ListDataDefinition(idDataGroup, includeDisabled);
        }
        
        public System.Guid[] ListDataDefinitionShowColumnInList(Dornebex.Noah.Portable.NoahWebService.CompanyDataShowColumnInList listType, System.Guid[] idScope, System.Nullable<Dornebex.Noah.Portable.NoahWebService.ScopeType> scopeType, Dornebex.Noah.Portable.NoahWebService.AccessionType[] accessionTypes) {
            return base.Channel.ListDataDefinitionShowColumnInList(listType, idScope, scopeType, accessionTypes);
        }
        
        public System.Guid[] ListDataEnumValue(System.Guid idDataDefinition) {
            return base.Channel.ListDataEnumValue(idDataDefinition);
        }
        
        public System.Guid[] ListDataGroup(System.Guid[] idScope, Dornebex.Noah.Portable.NoahWebService.ScopeType scopeType, Dornebex.Noah.Portable.NoahWebService.AccessionType[] accessionTypes) {
            return base.Channel.ListDataGroup(idScope, scopeType, accessionTypes);
        }

        public System.Tuple<Dornebex.Noah.Portable.NoahWebService.DataDefinition[],Dornebex.Noah.Portable.NoahWebService.CompanyData[],Dornebex.Noah.Portable.NoahWebService.DataGroup[]> ListDataGroupLoaded(System.Guid[] idScope, Dornebex.Noah.Portable.NoahWebService.ScopeType scopeType, Dornebex.Noah.Portable.NoahWebService.AccessionType[] accessionTypes) {
            return base.Channel.ListDataGroupLoaded(idScope, scopeType, accessionTypes);
        }
        
        public System.Guid[] ListDominanceRules(System.Guid idDataDefinition) {
            return base.Channel.ListDominanceRules(idDataDefinition);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CompanyData LoadCompanyData(System.Guid idDataDefinition) {
            return base.Channel.LoadCompanyData(idDataDefinition);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DataDefinition LoadDataDefinition(System.Guid id) {
            return base.Channel.LoadDataDefinition(id);
        }

        public System.Tuple<Dornebex.Noah.Portable.NoahWebService.DataDefinition[], Dornebex.Noah.Portable.NoahWebService.CompanyData[], Dornebex.Noah.Portable.NoahWebService.DataGroup[]> LoadDataDefinitionMultiple(System.Guid[] ids) {
            return base.Channel.LoadDataDefinitionMultiple(ids);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DataEnumValue LoadDataEnumValue(System.Guid id) {
            return base.Channel.LoadDataEnumValue(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DataEnumValue[] LoadDataEnumValues(System.Guid idDataDefinition) {
            return base.Channel.LoadDataEnumValues(idDataDefinition);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DataEnumValue LoadDataEnumValueByValue(System.Guid idDataDefinition, int value) {
            return base.Channel.LoadDataEnumValueByValue(idDataDefinition, value);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DataGroup LoadDataGroup(out int numDataDefinition, System.Guid id, bool includeDisabled) {
            return base.Channel.LoadDataGroup(out numDataDefinition, id, includeDisabled);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DominanceRule LoadDominanceRule(System.Guid id) {
            return base.Channel.LoadDominanceRule(id);
        }
        
        public bool SaveDataDefinitionFull(Dornebex.Noah.Portable.NoahWebService.DataDefinition dataDefinition, Dornebex.Noah.Portable.NoahWebService.CompanyData companyData, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.SaveDataDefinitionFull(dataDefinition, companyData, idCancelSignal);
        }
        
        public bool SaveDataGroup(Dornebex.Noah.Portable.NoahWebService.DataGroup dataGroup) {
            return base.Channel.SaveDataGroup(dataGroup);
        }
        
        public bool SaveDominanceRule(Dornebex.Noah.Portable.NoahWebService.DominanceRule dominanceRule) {
            return base.Channel.SaveDominanceRule(dominanceRule);
        }
        
        public System.Nullable<System.Guid>[] GetEntryIds(string[] codes) {
            return base.Channel.GetEntryIds(codes);
        }
        
        public System.Guid CreateEntryRootDirectory(System.Guid idEntry) {
            return base.Channel.CreateEntryRootDirectory(idEntry);
        }
        
        public bool DeleteDamp(System.Guid id) {
            return base.Channel.DeleteDamp(id);
        }
        
        public bool DeleteDryingDamp(System.Guid id) {
            return base.Channel.DeleteDryingDamp(id);
        }
        
        public bool DeleteEntry(System.Guid id) {
            return base.Channel.DeleteEntry(id);
        }
        
        public bool DeleteEntryCleaning(System.Guid id) {
            return base.Channel.DeleteEntryCleaning(id);
        }
        
        public bool DeleteEntryDiseaseTest(System.Guid id) {
            return base.Channel.DeleteEntryDiseaseTest(id);
        }
        
        public bool DeleteEntryHealthAnalyses(System.Guid id) {
            return base.Channel.DeleteEntryHealthAnalyses(id);
        }
        
        public bool DeleteEntryImprovement(System.Guid id) {
            return base.Channel.DeleteEntryImprovement(id);
        }
        
        public string[] ListEntriesCodeStartsWith(out int total, System.Nullable<System.Guid> idSpecies, string startsWith, int limit) {
            return base.Channel.ListEntriesCodeStartsWith(out total, idSpecies, startsWith, limit);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListEntries(Dornebex.Noah.Portable.NoahWebService.EntryFilter filter) {
            return base.Channel.ListEntries(filter);
        }
        
        public System.Guid[] ListEntryCleaning(System.Guid idEntry) {
            return base.Channel.ListEntryCleaning(idEntry);
        }
        
        public System.Guid[] ListEntryHealthAnalyses(System.Guid idEntry) {
            return base.Channel.ListEntryHealthAnalyses(idEntry);
        }
        
        public System.Guid[] ListEntryImprovements(System.Guid idEntry) {
            return base.Channel.ListEntryImprovements(idEntry);
        }
        
        public System.Guid[] ListEntryDiseaseTest(System.Guid idHealth) {
            return base.Channel.ListEntryDiseaseTest(idHealth);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Damp LoadDamp(System.Guid id) {
            return base.Channel.LoadDamp(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DampDrying LoadDampDrying(System.Guid id) {
            return base.Channel.LoadDampDrying(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Entry LoadEntry(System.Guid id) {
            return base.Channel.LoadEntry(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Entry LoadEntryByCode(string code) {
            return base.Channel.LoadEntryByCode(code);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Entry LoadEntryByPackageCode(string packageCode) {
            return base.Channel.LoadEntryByPackageCode(packageCode);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.EntryCleaning LoadEntryCleaning(System.Guid id) {
            return base.Channel.LoadEntryCleaning(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.EntryImprovement LoadEntryImprovement(System.Guid id) {
            return base.Channel.LoadEntryImprovement(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.EntryDiseaseTest LoadEntryDiseaseTest(System.Guid id) {
            return base.Channel.LoadEntryDiseaseTest(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.EntryInfo LoadEntryInfo(System.Guid idEntry, System.Nullable<System.DateTime> stockDate) {
            return base.Channel.LoadEntryInfo(idEntry, stockDate);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.EntryHealthAnalyses LoadEntryHealthAnalyses(System.Guid id) {
            return base.Channel.LoadEntryHealthAnalyses(id);
        }
        
        public bool RemoveEntryPackagedSeeds(System.Guid idEntry) {
            return base.Channel.RemoveEntryPackagedSeeds(idEntry);
        }
        
        public bool SaveDamp(Dornebex.Noah.Portable.NoahWebService.Damp damp) {
            return base.Channel.SaveDamp(damp);
        }
        
        public bool SaveDampDrying(Dornebex.Noah.Portable.NoahWebService.DampDrying dampDrying) {
            return base.Channel.SaveDampDrying(dampDrying);
        }
        
        public bool SaveEntry(Dornebex.Noah.Portable.NoahWebService.Entry entry, bool ignoreStockCoherency) {
            return base.Channel.SaveEntry(entry, ignoreStockCoherency);
        }
        
        public bool SaveEntryCleaning(Dornebex.Noah.Portable.NoahWebService.EntryCleaning entryCleaning) {
            return base.Channel.SaveEntryCleaning(entryCleaning);
        }
        
        public bool SaveEntryDiseaseTest(Dornebex.Noah.Portable.NoahWebService.EntryDiseaseTest entryDiseaseTest) {
            return base.Channel.SaveEntryDiseaseTest(entryDiseaseTest);
        }
        
        public bool SaveEntryHealthAnalyses(Dornebex.Noah.Portable.NoahWebService.EntryHealthAnalyses entryHealthAnalyses) {
            return base.Channel.SaveEntryHealthAnalyses(entryHealthAnalyses);
        }
        
        public bool SaveEntryImprovement(Dornebex.Noah.Portable.NoahWebService.EntryImprovement entryImprovement) {
            return base.Channel.SaveEntryImprovement(entryImprovement);
        }
        
        public bool DeleteLand(System.Guid id) {
            return base.Channel.DeleteLand(id);
        }
        
        public bool DeletePlot(System.Guid id) {
            return base.Channel.DeletePlot(id);
        }
        
        public bool DeleteSector(System.Guid id) {
            return base.Channel.DeleteSector(id);
        }
        
        public bool DeleteSectorItem(System.Guid id) {
            return base.Channel.DeleteSectorItem(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Land LoadLand(System.Guid id) {
            return base.Channel.LoadLand(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Plot LoadPlot(System.Guid id) {
            return base.Channel.LoadPlot(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Sector LoadSector(System.Guid id) {
            return base.Channel.LoadSector(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.SectorArea LoadSectorArea(System.Guid id) {
            return base.Channel.LoadSectorArea(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.SectorItem LoadSectorItem(System.Guid id) {
            return base.Channel.LoadSectorItem(id);
        }
        
        public bool DeleteTypeClient(System.Guid id) {
            return base.Channel.DeleteTypeClient(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeClient LoadTypeClient(System.Guid id) {
            return base.Channel.LoadTypeClient(id);
        }
        
        public bool SaveTypeClient(Dornebex.Noah.Portable.NoahWebService.TypeClient typeClient) {
            return base.Channel.SaveTypeClient(typeClient);
        }
        
        public System.Guid[] ListTypesClient() {
            return base.Channel.ListTypesClient();
        }
        
        public bool DeleteTypeSubsubspecies(System.Guid idSubsubspecies) {
            return base.Channel.DeleteTypeSubsubspecies(idSubsubspecies);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeSubsubspecies LoadTypeSubsubspecies(System.Guid idSubsubspecies) {
            return base.Channel.LoadTypeSubsubspecies(idSubsubspecies);
        }
        
        public bool SaveTypeSubsubspecies(Dornebex.Noah.Portable.NoahWebService.TypeSubsubspecies subsubspecies) {
            return base.Channel.SaveTypeSubsubspecies(subsubspecies);
        }
        
        public System.Guid[] ListTypesSubsubspecies(System.Guid idSubspecies) {
            return base.Channel.ListTypesSubsubspecies(idSubspecies);
        }
        
        public bool DeleteTypeSubspecies(System.Guid idSubspecies) {
            return base.Channel.DeleteTypeSubspecies(idSubspecies);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeSubspecies LoadTypeSubspecies(System.Guid idSubspecies) {
            return base.Channel.LoadTypeSubspecies(idSubspecies);
        }
        
        public bool SaveTypeSubspecies(Dornebex.Noah.Portable.NoahWebService.TypeSubspecies subspecies) {
            return base.Channel.SaveTypeSubspecies(subspecies);
        }
        
        public System.Guid[] ListTypesSubspecies(System.Guid idSpecies) {
            return base.Channel.ListTypesSubspecies(idSpecies);
        }
        
        public bool DeleteTypeBankAccount(System.Guid id) {
            return base.Channel.DeleteTypeBankAccount(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeBankAccount LoadTypeBankAccount(System.Guid id) {
            return base.Channel.LoadTypeBankAccount(id);
        }
        
        public bool SaveTypeBankAccount(Dornebex.Noah.Portable.NoahWebService.TypeBankAccount typeBankAccount) {
            return base.Channel.SaveTypeBankAccount(typeBankAccount);
        }
        
        public System.Guid[] ListTypesBankAccount() {
            return base.Channel.ListTypesBankAccount();
        }
        
        public bool DeleteClientAddress(System.Guid id) {
            return base.Channel.DeleteClientAddress(id);
        }
        
        public System.Guid[] ListClientAddress(System.Guid idClient) {
            return base.Channel.ListClientAddress(idClient);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ClientAddress LoadClientAddress(System.Guid id) {
            return base.Channel.LoadClientAddress(id);
        }
        
        public bool SaveClientAddress(Dornebex.Noah.Portable.NoahWebService.ClientAddress clientAddress) {
            return base.Channel.SaveClientAddress(clientAddress);
        }
        
        public System.Guid CreateClientRootDirectory(System.Guid idClient) {
            return base.Channel.CreateClientRootDirectory(idClient);
        }
        
        public System.Guid ClientLogin(out bool userNameExist, out bool validPassword, System.Guid idCompany, string userName, string password) {
            return base.Channel.ClientLogin(out userNameExist, out validPassword, idCompany, userName, password);
        }
        
        public bool DeleteClient(System.Guid id) {
            return base.Channel.DeleteClient(id);
        }
        
        public System.Guid[] ListClients(bool enabled) {
            return base.Channel.ListClients(enabled);
        }
        
        public System.Guid[] ListClientsAdvanced(System.Guid idTypeClient, string filter, bool anySearchWord, bool includeDisabled) {
            return base.Channel.ListClientsAdvanced(idTypeClient, filter, anySearchWord, includeDisabled);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Client LoadClient(System.Guid id) {
            return base.Channel.LoadClient(id);
        }
        
        public bool SaveClient(Dornebex.Noah.Portable.NoahWebService.Client client) {
            return base.Channel.SaveClient(client);
        }
        
        public bool DeleteCountry(System.Guid id) {
            return base.Channel.DeleteCountry(id);
        }
        
        public bool DeleteCountrySpeciesDirectory(System.Guid id) {
            return base.Channel.DeleteCountrySpeciesDirectory(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Country LoadCountry(System.Guid id) {
            return base.Channel.LoadCountry(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Country[] LoadCountriesMultiple() {
            return base.Channel.LoadCountriesMultiple();
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CountrySpeciesDirectory LoadCountrySpeciesDirectory(System.Guid id) {
            return base.Channel.LoadCountrySpeciesDirectory(id);
        }
        
        public bool SaveCountry(Dornebex.Noah.Portable.NoahWebService.Country country) {
            return base.Channel.SaveCountry(country);
        }
        
        public bool SaveCountrySpeciesDirectory(out System.Guid idDirectory, Dornebex.Noah.Portable.NoahWebService.CountrySpeciesDirectory countrySpeciesDirectory) {
            return base.Channel.SaveCountrySpeciesDirectory(out idDirectory, countrySpeciesDirectory);
        }
        
        public bool SaveCountryTypeDocuments(System.Guid idCountry, System.Guid[] typeDocuments) {
            return base.Channel.SaveCountryTypeDocuments(idCountry, typeDocuments);
        }
        
        public System.Guid[] ListCountries() {
            return base.Channel.ListCountries();
        }
        
        public System.Guid[] ListCountrySpeciesDirectories(System.Guid idCountry, System.Guid[] idSpecies) {
            return base.Channel.ListCountrySpeciesDirectories(idCountry, idSpecies);
        }
        
        public System.Guid[] ListCountryTypeDocuments(System.Guid idCountry) {
            return base.Channel.ListCountryTypeDocuments(idCountry);
        }
        
        public bool DeleteDocument(System.Guid id) {
            return base.Channel.DeleteDocument(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Document LoadDocument(System.Guid id) {
            return base.Channel.LoadDocument(id);
        }
        
        public bool SaveDocument(Dornebex.Noah.Portable.NoahWebService.Document document) {
            return base.Channel.SaveDocument(document);
        }
        
        public System.Guid[] ListDocuments(System.Guid idDocumentation) {
            return base.Channel.ListDocuments(idDocumentation);
        }
        
        public bool DeleteDocumentation(System.Guid id) {
            return base.Channel.DeleteDocumentation(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Documentation LoadDocumentation(System.Guid id) {
            return base.Channel.LoadDocumentation(id);
        }
        
        public bool SaveDocumentation(Dornebex.Noah.Portable.NoahWebService.Documentation documentation) {
            return base.Channel.SaveDocumentation(documentation);
        }
        
        public bool DeleteTypeDocument(System.Guid id) {
            return base.Channel.DeleteTypeDocument(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeDocument LoadTypeDocument(System.Guid id) {
            return base.Channel.LoadTypeDocument(id);
        }
        
        public bool SaveTypeDocument(Dornebex.Noah.Portable.NoahWebService.TypeDocument typeDocument) {
            return base.Channel.SaveTypeDocument(typeDocument);
        }
        
        public System.Guid[] ListTypesDocuments(System.Nullable<Dornebex.Noah.Portable.NoahWebService.TypeDocumentScope> scope) {
            return base.Channel.ListTypesDocuments(scope);
        }
        
        public bool CheckFileCompleted(System.Guid idFile, Dornebex.Noah.Portable.NoahWebService.TypeFileData type, int version) {
            return base.Channel.CheckFileCompleted(idFile, type, version);
        }
        
        public bool DeleteDirectory(System.Guid id, bool physically) {
            return base.Channel.DeleteDirectory(id, physically);
        }
        
        public bool DeleteDirectoryUser(System.Guid id) {
            return base.Channel.DeleteDirectoryUser(id);
        }
        
        public bool DeleteFile(System.Guid id) {
            return base.Channel.DeleteFile(id);
        }
        
        public bool DeleteFilePermanently(System.Guid id) {
            return base.Channel.DeleteFilePermanently(id);
        }
        
        public bool DeleteFileData(System.Guid idFile, Dornebex.Noah.Portable.NoahWebService.TypeFileData type, int version) {
            return base.Channel.DeleteFileData(idFile, type, version);
        }
        
        public int GetDirectoryFilesCount(System.Guid id) {
            return base.Channel.GetDirectoryFilesCount(id);
        }
        
        public System.Guid[] ListDirectories(System.Guid idDirectory) {
            return base.Channel.ListDirectories(idDirectory);
        }
        
        public System.Guid[] ListDirectoryUsers(System.Guid idDirectory) {
            return base.Channel.ListDirectoryUsers(idDirectory);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DirectoryInfo[] ListDirectoryInfoByObjectType(System.Tuple<System.Guid,Dornebex.Noah.Portable.NoahWebService.DirectoryInfoObjectType,Dornebex.Noah.Portable.NoahWebService.FileMetadataFilter[]>[] ids) {
            return base.Channel.ListDirectoryInfoByObjectType(ids);
        }
        
        public System.Guid[] ListFiles(System.Guid idDirectory, System.Nullable<System.Guid> idCreatedBy) {
            return base.Channel.ListFiles(idDirectory, idCreatedBy);
        }
        
        public System.Tuple<System.Guid,System.Guid[]>[] ListFilesWithMetadata(Dornebex.Noah.Portable.NoahWebService.ListFilesWithMetadataRequest request) {
            return base.Channel.ListFilesWithMetadata(request);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.FileData[] ListFileVersions(System.Guid idFile) {
            return base.Channel.ListFileVersions(idFile);
        }

        public Dornebex.Noah.Portable.NoahWebService.Directory LoadDirectory(System.Guid id) {
            return base.Channel.LoadDirectory(id);
        }

        public Dornebex.Noah.Portable.NoahWebService.Directory[] LoadDirectories(System.Guid[] ids) {
            return base.Channel.LoadDirectories(ids);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DirectoryUser LoadDirectoryUser(System.Guid id) {
            return base.Channel.LoadDirectoryUser(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.File LoadFile(System.Guid id) {
            return base.Channel.LoadFile(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.File LoadFileByName(System.Guid idDirectory, string filename) {
            return base.Channel.LoadFileByName(idDirectory, filename);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.FileData LoadFileData(System.Guid idFile, Dornebex.Noah.Portable.NoahWebService.TypeFileData type, int version) {
            return base.Channel.LoadFileData(idFile, type, version);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.FileInfo LoadFileInfo(System.Guid idFile, int version) {
            return base.Channel.LoadFileInfo(idFile, version);
        }
        
        public bool SaveDirectory(Dornebex.Noah.Portable.NoahWebService.Directory directory) {
            return base.Channel.SaveDirectory(directory);
        }
        
        public bool SaveDirectoryUser(Dornebex.Noah.Portable.NoahWebService.DirectoryUser data) {
            return base.Channel.SaveDirectoryUser(data);
        }
        
        public bool SaveFile(Dornebex.Noah.Portable.NoahWebService.File file) {
            return base.Channel.SaveFile(file);
        }
        
        public bool SaveFiles(Dornebex.Noah.Portable.NoahWebService.File[] files) {
            return base.Channel.SaveFiles(files);
        }
        
        public bool SaveFileData(out int version, Dornebex.Noah.Portable.NoahWebService.FileData fileData) {
            return base.Channel.SaveFileData(out version, fileData);
        }

        public Dornebex.Noah.Portable.NoahWebService.SearchFileItem[] SearchFiles(Dornebex.Noah.Portable.NoahWebService.StringFilter search, Dornebex.Noah.Portable.NoahWebService.StringFilter directoryName, string[] extensions, System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate, System.Nullable<System.Guid> cancelSignal, bool onlyDeleted) {
            return base.Channel.SearchFiles(search, directoryName, extensions, fromDate, toDate, cancelSignal, onlyDeleted);
        }
        
        public bool ChangeFileImageOrientation(System.Guid idFile, int version, System.Nullable<int> changeOrientation, System.Nullable<int> changeFlip) {
            return base.Channel.ChangeFileImageOrientation(idFile, version, changeOrientation, changeFlip);
        }
        
        public System.Guid CreatePhenologyDataValueDirectory(System.Guid idPhenologyGroup, System.Guid idData) {
            return base.Channel.CreatePhenologyDataValueDirectory(idPhenologyGroup, idData);
        }
        
        public bool DeletePhenology(System.Guid id) {
            return base.Channel.DeletePhenology(id);
        }
        
        public bool DeletePhenologyDataValue(System.Guid idPhenologyGroup, System.Guid idDataDefinition) {
            return base.Channel.DeletePhenologyDataValue(idPhenologyGroup, idDataDefinition);
        }
        
        public bool DeletePhenologyGroup(System.Guid id) {
            return base.Channel.DeletePhenologyGroup(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Phenology LoadPhenology(System.Guid id) {
            return base.Channel.LoadPhenology(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PhenologyDataValue LoadPhenologyDataValue(System.Guid idPhenologyGroup, System.Guid idDataDefinition) {
            return base.Channel.LoadPhenologyDataValue(idPhenologyGroup, idDataDefinition);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PhenologyGroup LoadPhenologyGroup(System.Guid id) {
            return base.Channel.LoadPhenologyGroup(id);
        }
        
        public bool SavePhenology(Dornebex.Noah.Portable.NoahWebService.Phenology phenology) {
            return base.Channel.SavePhenology(phenology);
        }
        
        public bool SavePhenologyDataValue(Dornebex.Noah.Portable.NoahWebService.PhenologyDataValue phenologyDataValue) {
            return base.Channel.SavePhenologyDataValue(phenologyDataValue);
        }
        
        public bool SavePhenologyDataValues(Dornebex.Noah.Portable.NoahWebService.PhenologyDataValue[] phenologyDataValues) {
            return base.Channel.SavePhenologyDataValues(phenologyDataValues);
        }
        
        public bool SavePhenologyGroup(Dornebex.Noah.Portable.NoahWebService.PhenologyGroup phenologyGroup) {
            return base.Channel.SavePhenologyGroup(phenologyGroup);
        }
        
        public System.Guid[] ListPhenologys() {
            return base.Channel.ListPhenologys();
        }
        
        public System.Guid[] ListPhenologyGroups(System.Guid idPhenology) {
            return base.Channel.ListPhenologyGroups(idPhenology);
        }
        
        public System.Guid[] ListCharacterizationGroupsFromPhenologyGroup(System.Guid idPhenologyGroup) {
            return base.Channel.ListCharacterizationGroupsFromPhenologyGroup(idPhenologyGroup);
        }
        
        public bool CopyCharacterizationGroupToAccession(System.Guid idCharacterizationGroupSourceA, System.Guid idCharacterizationGroupSourceB, System.Guid idAccession, bool copyNullValues) {
            return base.Channel.CopyCharacterizationGroupToAccession(idCharacterizationGroupSourceA, idCharacterizationGroupSourceB, idAccession, copyNullValues);
        }
        
        public bool CopyCharacterizationGroupToAccessionMultiple(System.Guid[] idCharacterizationGroupsSourceA, System.Guid[] idCharacterizationGroupsSourceB, System.Guid[] idAccessions, bool copyNullValues) {
            return base.Channel.CopyCharacterizationGroupToAccessionMultiple(idCharacterizationGroupsSourceA, idCharacterizationGroupsSourceB, idAccessions, copyNullValues);
        }
        
        public bool CopyCharacterizationGroupToCharacterizationGroup(System.Guid idCharacterizationGroupSourceA, System.Guid idCharacterizationGroupSourceB, System.Guid idCharacterizationGroup, bool copyNullValues) {
            return base.Channel.CopyCharacterizationGroupToCharacterizationGroup(idCharacterizationGroupSourceA, idCharacterizationGroupSourceB, idCharacterizationGroup, copyNullValues);
        }
        
        public System.Guid CreateCharacterizationDataValueDirectory(System.Guid idCharacterizationDataValue) {
            return base.Channel.CreateCharacterizationDataValueDirectory(idCharacterizationDataValue);
        }
        
        public bool DeleteCharacterization(System.Guid id) {
            return base.Channel.DeleteCharacterization(id);
        }
        
        public bool DeleteCharacterizationDataValue(System.Guid id) {
            return base.Channel.DeleteCharacterizationDataValue(id);
        }
        
        public bool DeleteCharacterizationDataValueDirectory(System.Guid id) {
            return base.Channel.DeleteCharacterizationDataValueDirectory(id);
        }
        
        public bool DeleteCharacterizationGroup(System.Guid id) {
            return base.Channel.DeleteCharacterizationGroup(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationPredictionResponse GetCharacterizationPrediction(Dornebex.Noah.Portable.NoahWebService.CharacterizationPredictionRequest request) {
            return base.Channel.GetCharacterizationPrediction(request);
        }

        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue.ChangedItem[] GetSaveCharacterizationDataValuesChangedRows(System.Guid id) {
            return base.Channel.GetSaveCharacterizationDataValuesChangedRows(id);
        }
        
        public System.Guid[] ListCharacterizations() {
            return base.Channel.ListCharacterizations();
        }
        
        public System.Guid[] ListCharacterizationDataValues(System.Guid idCharacterizationGroup, System.Guid idDataDefinition) {
            return base.Channel.ListCharacterizationDataValues(idCharacterizationGroup, idDataDefinition);
        }
        
        public System.Guid[] ListCharacterizationGroups(System.Guid idCharacterization) {
            return base.Channel.ListCharacterizationGroups(idCharacterization);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListCharacterizationGroupsAdvanced(Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupFilter filter) {
            return base.Channel.ListCharacterizationGroupsAdvanced(filter);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupInfo[] ListCharacterizationGroupsByType(Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupType type, System.Guid[] idAccessions) {
            return base.Channel.ListCharacterizationGroupsByType(type, idAccessions);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupInfo[] ListCharacterizationGroupsOfTrial(Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupType[] types, System.Guid[] idAccessions) {
            return base.Channel.ListCharacterizationGroupsOfTrial(types, idAccessions);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue[] ListCharacteristicsSummary(System.Guid idCharacterizationGroup) {
            return base.Channel.ListCharacteristicsSummary(idCharacterizationGroup);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue[][] ListCharacteristicsSummaryMultiple(System.Guid[] idCharacterizationGroups, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.ListCharacteristicsSummaryMultiple(idCharacterizationGroups, cancelSignal);
        }

        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue[] ListCharacteristicsShowColumnInList(System.Guid idCharacterizationGroup, Dornebex.Noah.Portable.NoahWebService.CompanyDataShowColumnInList listType) {
            return base.Channel.ListCharacteristicsShowColumnInList(idCharacterizationGroup, listType);
        }

        public Dornebex.Noah.Portable.NoahWebService.Characterization LoadCharacterization(System.Guid id) {
            return base.Channel.LoadCharacterization(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue LoadCharacterizationDataValue(System.Guid id) {
            return base.Channel.LoadCharacterizationDataValue(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue LoadLastCharacterizationDataValue(System.Guid idCharacterizationGroup, System.Guid idDataDefinition) {
            return base.Channel.LoadLastCharacterizationDataValue(idCharacterizationGroup, idDataDefinition);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue[] LoadCharacterizationDataValues(System.Guid idCharacterizationGroup, System.Guid[] IdDataDefinitions, System.Nullable<System.DateTime> date, bool includePrevious, bool loadHistory) {
            return base.Channel.LoadCharacterizationDataValues(idCharacterizationGroup, IdDataDefinitions, date, includePrevious, loadHistory);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue[][] LoadCharacterizationDataValuesMultiple(System.Guid[] idCharacterizationGroups, System.Guid[] IdDataDefinitions, System.Nullable<System.DateTime> date, System.Nullable<System.Guid> cancelSignal, bool includePrevious, bool loadHistory) {
            return base.Channel.LoadCharacterizationDataValuesMultiple(idCharacterizationGroups, IdDataDefinitions, date, cancelSignal, includePrevious, loadHistory);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationValuesCalendar LoadCharacterizationDataValuesCalendar(System.Guid[] idCharacterizationGroups, System.Guid[] idDataDefinitions) {
            return base.Channel.LoadCharacterizationDataValuesCalendar(idCharacterizationGroups, idDataDefinitions);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationGroup LoadCharacterizationGroup(System.Guid id) {
            return base.Channel.LoadCharacterizationGroup(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationGroup[] LoadCharacterizationGroups(System.Guid[] idCharacterizationGroups, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.LoadCharacterizationGroups(idCharacterizationGroups, idCancelSignal);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupInfoView[] LoadCharacterizationGroupInfoView(System.Guid[] idCharacterizationGroups, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.LoadCharacterizationGroupInfoView(idCharacterizationGroups, idCancelSignal);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationGroup LoadCharacterizationGroupByType(System.Guid idCharacterization, Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupType type) {
            return base.Channel.LoadCharacterizationGroupByType(idCharacterization, type);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CharacterizationGroup[] LoadCharacterizationsGroupByType(System.Guid[] idsCharacterization, Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupType type) {
            return base.Channel.LoadCharacterizationsGroupByType(idsCharacterization, type);
        }
        
        public bool SaveCharacterization(Dornebex.Noah.Portable.NoahWebService.Characterization characterization, Dornebex.Noah.Portable.NoahWebService.CharacterizationReferenceTable referenceTable, System.Nullable<System.Guid> idReferencedTable) {
            return base.Channel.SaveCharacterization(characterization, referenceTable, idReferencedTable);
        }
        
        public bool SaveCharacterizationDataValue(Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue characterizationDataValue) {
            return base.Channel.SaveCharacterizationDataValue(characterizationDataValue);
        }
        
        public bool SaveCharacterizationDataValues(Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue[] characterizationDataValues, System.DateTime date, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.SaveCharacterizationDataValues(characterizationDataValues, date, cancelSignal);
        }
        
        public bool SaveCharacterizationDataValuesWithExtra(Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue[] characterizationDataValues, Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupExtra[] extraValues, System.DateTime date, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.SaveCharacterizationDataValuesWithExtra(characterizationDataValues, extraValues, date, cancelSignal);
        }
        
        public bool SaveCharacterizationGroup(Dornebex.Noah.Portable.NoahWebService.CharacterizationGroup characterizationGroup, Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupReferenceTable referenceTable, System.Nullable<System.Guid> idReferencedTable) {
            return base.Channel.SaveCharacterizationGroup(characterizationGroup, referenceTable, idReferencedTable);
        }
        
        public System.Guid[] SortCharacterizationGroupsBySowingOrder(System.Guid[] idCharacterizationGroups, Dornebex.Noah.Portable.NoahWebService.ResearchSowingOrder sowingOrder) {
            return base.Channel.SortCharacterizationGroupsBySowingOrder(idCharacterizationGroups, sowingOrder);
        }
        
        public System.Guid[] CharacterizationGroupsAreNotEmpty(System.Guid[] idCharacterizationGroups) {
            return base.Channel.CharacterizationGroupsAreNotEmpty(idCharacterizationGroups);
        }
        
        public bool DeleteTypeCollection(System.Guid id) {
            return base.Channel.DeleteTypeCollection(id);
        }
        
        public bool DeleteTrial(System.Guid id) {
            return base.Channel.DeleteTrial(id);
        }
        
        public bool DeleteTrialItemVarietyDataCollection(System.Guid id) {
            return base.Channel.DeleteTrialItemVarietyDataCollection(id);
        }

        public bool DeleteTrialItemVarietyPlant(System.Guid id) {
            return base.Channel.DeleteTrialItemVarietyPlant(id);
        }
        
        public bool DeleteTrialItemVarietyFruit(System.Guid id) {
            return base.Channel.DeleteTrialItemVarietyFruit(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListTrialsAdvanced(Dornebex.Noah.Portable.NoahWebService.TrialFilter filter) {
            return base.Channel.ListTrialsAdvanced(filter);
        }

        public System.Guid[] ListTrials(out int totalItems, Dornebex.Noah.Portable.NoahWebService.TrialState[] states, System.Nullable<System.Guid> idSpecies, System.Nullable<System.Guid> idCountry, Dornebex.Noah.Portable.NoahWebService.TrialListSort sort, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListTrials(out totalItems, states, idSpecies, idCountry, sort, requestPage);
        }
        
        public System.Tuple<Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyPlant[],Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyFruit[],Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyDataCollection[]> ListTrialItemsTreeLoaded(System.Guid idTrial, bool loadPlants, bool loadFruits, bool loadDataCollection, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.ListTrialItemsTreeLoaded(idTrial, loadPlants, loadFruits, loadDataCollection, idCancelSignal);
        }
        
        public string[] ListTrialsCodeStartsWith(out int total, string startsWith, int limit) {
            return base.Channel.ListTrialsCodeStartsWith(out total, startsWith, limit);
        }
        
        public System.Guid[] ListTrialsByKeywords(out int totalItems, string search, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListTrialsByKeywords(out totalItems, search, requestPage);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyDataCollection[] ListTrialItemVarietyDataCollection(System.Guid idTrial, System.Guid idParent, Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyDataCollectionType parentType) {
            return base.Channel.ListTrialItemVarietyDataCollection(idTrial, idParent, parentType);
        }

        public System.Guid[] ListTrialItemVarietyPlant(System.Guid idTrialItemVariety) {
            return base.Channel.ListTrialItemVarietyPlant(idTrialItemVariety);
        }
        
        public System.Guid[] ListTrialItemVarietyFruit(System.Guid idTrialItemVariety) {
            return base.Channel.ListTrialItemVarietyFruit(idTrialItemVariety);
        }

        public Dornebex.Noah.Portable.NoahWebService.Trial LoadTrialByCode(string code) {
            return base.Channel.LoadTrialByCode(code);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Trial LoadTrial(System.Guid id) {
            return base.Channel.LoadTrial(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TrialDataForList LoadTrialDataForList(System.Guid id) {
            return base.Channel.LoadTrialDataForList(id);
        }

        public Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyDataCollection LoadTrialItemVarietyDataCollection(System.Guid id) {
            return base.Channel.LoadTrialItemVarietyDataCollection(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyPlant LoadTrialItemVarietyPlant(System.Guid id) {
            return base.Channel.LoadTrialItemVarietyPlant(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyFruit LoadTrialItemVarietyFruit(System.Guid id) {
            return base.Channel.LoadTrialItemVarietyFruit(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TrialVariety LoadTrialVariety(System.Guid id) {
            return base.Channel.LoadTrialVariety(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Trial SaveTrial(Dornebex.Noah.Portable.NoahWebService.Trial trial, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.SaveTrial(trial, idCancelSignal);
        }
        
        public System.Nullable<System.Guid> SaveTrialClone(Dornebex.Noah.Portable.NoahWebService.TrialCloneRequest request) {
            return base.Channel.SaveTrialClone(request);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyDataCollection SaveTrialItemVarietyDataCollection(Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyDataCollection data) {
            return base.Channel.SaveTrialItemVarietyDataCollection(data);
        }

        public bool SaveTrialItemVarietyPlant(out string code, Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyPlant data) {
            return base.Channel.SaveTrialItemVarietyPlant(out code, data);
        }

        public bool SaveTrialItemVarietyFruit(out string code, Dornebex.Noah.Portable.NoahWebService.TrialItemVarietyFruit data) {
            return base.Channel.SaveTrialItemVarietyFruit(out code, data);
        }
        
        public System.Nullable<int> SetPlantsToResearchAccession(System.Guid idPhase, System.Guid idAccession, int plantsToSet) {
            return base.Channel.SetPlantsToResearchAccession(idPhase, idAccession, plantsToSet);
        }
        
        public System.Guid CreateResearchRootDirectory(System.Guid idResearch) {
            return base.Channel.CreateResearchRootDirectory(idResearch);
        }
        
        public System.Guid CreateResearchPlantRootDirectory(System.Guid idResearchPlant) {
            return base.Channel.CreateResearchPlantRootDirectory(idResearchPlant);
        }
        
        public bool DeleteResearchPhase(System.Guid id) {
            return base.Channel.DeleteResearchPhase(id);
        }
        
        public bool DeleteResearchCross(out System.Guid[] deleted, System.Guid id) {
            return base.Channel.DeleteResearchCross(out deleted, id);
        }
        
        public bool DeleteAllResearchCrosses(System.Guid idResearch) {
            return base.Channel.DeleteAllResearchCrosses(idResearch);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlant.DeleteExceptionDetails[] DeleteResearchPlant(System.Guid[] ids) {
            return base.Channel.DeleteResearchPlant(ids);
        }
        
        public bool DeleteResearchPlantDirectory(System.Guid id) {
            return base.Channel.DeleteResearchPlantDirectory(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlantCross.DeleteExceptionDetails[] DeleteResearchPlantCross(System.Guid[] ids) {
            return base.Channel.DeleteResearchPlantCross(ids);
        }
        
        public bool DeleteResearchPlantCrossFruit(System.Guid id) {
            return base.Channel.DeleteResearchPlantCrossFruit(id);
        }
        
        public bool FindResearchCrosses(System.Guid idResearch, Dornebex.Noah.Portable.NoahWebService.AccessionFilter filterRestrictionsFemale, Dornebex.Noah.Portable.NoahWebService.AccessionFilter filterRestrictionsMale, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.FindResearchCrosses(idResearch, filterRestrictionsFemale, filterRestrictionsMale, cancelSignal);
        }
        
        public System.Guid[] ListResearches(out int totalItems, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage, System.Nullable<System.Guid> idSpecies, bool onlyPhytopathology, Dornebex.Noah.Portable.NoahWebService.ResearchState[] states) {
            return base.Channel.ListResearches(out totalItems, requestPage, idSpecies, onlyPhytopathology, states);
        }

        public Dornebex.Noah.Portable.NoahWebService.ListResult ListResearchesAdvanced(Dornebex.Noah.Portable.NoahWebService.ResearchFilter filter) {
            return base.Channel.ListResearchesAdvanced(filter);
        }

        public string[] ListResearchesCodeStartsWith(out int total, string startsWith, int limit) {
            return base.Channel.ListResearchesCodeStartsWith(out total, startsWith, limit);
        }

        public System.Guid[] ListResearchCrosses(System.Guid idResearch) {
            return base.Channel.ListResearchCrosses(idResearch);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchCross[] ListResearchCrossesLoaded(System.Guid idResearch, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.ListResearchCrossesLoaded(idResearch, cancelSignal);
        }
        
        public System.Guid[] ListResearchPhases(System.Guid idResearch) {
            return base.Channel.ListResearchPhases(idResearch);
        }
        
        public System.Tuple<System.Guid,System.Guid[]>[] ListResearchPlants(System.Guid idPhase) {
            return base.Channel.ListResearchPlants(idPhase);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlantCross[] ListResearchPlantsCrosses(System.Guid idPhase) {
            return base.Channel.ListResearchPlantsCrosses(idPhase);
        }
        
        public System.Guid[] ListResearchPlantsCrossesByNumber(System.Guid idResearch, int number) {
            return base.Channel.ListResearchPlantsCrossesByNumber(idResearch, number);
        }
        
        public System.Guid[] ListResearchPlantCrossFruits(System.Guid idResearchPlantCross) {
            return base.Channel.ListResearchPlantCrossFruits(idResearchPlantCross);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Research LoadResearch(System.Guid id) {
            return base.Channel.LoadResearch(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchCross LoadResearchCross(System.Guid id) {
            return base.Channel.LoadResearchCross(id);
        }

        public Dornebex.Noah.Portable.NoahWebService.ResearchPhase LoadResearchPhase(System.Guid id) {
            return base.Channel.LoadResearchPhase(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPhase LoadResearchPhaseByNumber(System.Guid idResearch, int number) {
            return base.Channel.LoadResearchPhaseByNumber(idResearch, number);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPhaseSample[] LoadResearchPhaseSamples(System.Guid idPhase) {
            return base.Channel.LoadResearchPhaseSamples(idPhase);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlant LoadResearchPlant(System.Guid id) {
            return base.Channel.LoadResearchPlant(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlant[] LoadResearchPlants(System.Guid[] ids, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.LoadResearchPlants(ids, cancelSignal);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlantCross LoadResearchPlantCross(System.Guid id) {
            return base.Channel.LoadResearchPlantCross(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlantCrossFruit LoadResearchPlantCrossFruit(System.Guid id) {
            return base.Channel.LoadResearchPlantCrossFruit(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Research SaveResearch(Dornebex.Noah.Portable.NoahWebService.Research research) {
            return base.Channel.SaveResearch(research);
        }

        public Dornebex.Noah.Portable.NoahWebService.ResearchCross SaveResearchCross(Dornebex.Noah.Portable.NoahWebService.ResearchCross researchCross, Dornebex.Noah.Portable.NoahWebService.Research research, bool forceExistingInDb, bool updateHybridParentalsIfSwapped) {
            return base.Channel.SaveResearchCross(researchCross, research, forceExistingInDb, updateHybridParentalsIfSwapped);
        }

        public bool SetResearchCrossesFieldCodes(System.Guid idResearch, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.SetResearchCrossesFieldCodes(idResearch, cancelSignal);
        }

        public bool ClearResearchCrossesFieldCodes(System.Guid idResearch, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.ClearResearchCrossesFieldCodes(idResearch, cancelSignal);
        }

        public bool SetResearchCrossFemaleFieldCode(System.Guid idResearchCross, string femaleFieldCode, System.Guid idResearch) {
            return base.Channel.SetResearchCrossFemaleFieldCode(idResearchCross, femaleFieldCode, idResearch);
        }

        public bool SetResearchCrossMaleFieldCode(System.Guid idResearchCross, string maleFieldCode, System.Guid idAccessionMale, System.Guid idResearch) {
            return base.Channel.SetResearchCrossMaleFieldCode(idResearchCross, maleFieldCode, idAccessionMale, idResearch);
        }
        
        public bool SaveResearchCrosses(Dornebex.Noah.Portable.NoahWebService.ResearchCross[] researchCrosses, Dornebex.Noah.Portable.NoahWebService.Research research, System.Nullable<System.Guid> cancelSignal, bool partialAdd, bool setRelativeCrosses) {
            return base.Channel.SaveResearchCrosses(researchCrosses, research, cancelSignal, partialAdd, setRelativeCrosses);
        }
        
        public bool SaveResearchPhase(Dornebex.Noah.Portable.NoahWebService.ResearchPhase researchPhase) {
            return base.Channel.SaveResearchPhase(researchPhase);
        }
        
        public bool SaveResearchPhaseSamples(Dornebex.Noah.Portable.NoahWebService.ResearchPhaseSample[] researchPhaseSamples, bool isPartial) {
            return base.Channel.SaveResearchPhaseSamples(researchPhaseSamples, isPartial);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPlant SaveResearchPlant(Dornebex.Noah.Portable.NoahWebService.ResearchPlant researchPlant) {
            return base.Channel.SaveResearchPlant(researchPlant);
        }
        
        public bool SaveResearchPlantCross(out System.Guid idAccession, Dornebex.Noah.Portable.NoahWebService.ResearchPlantCross researchPlantCross, string accessionCode, Dornebex.Noah.Portable.NoahWebService.AccessionType accessionType) {
            return base.Channel.SaveResearchPlantCross(out idAccession, researchPlantCross, accessionCode, accessionType);
        }

        public bool SaveResearchPlantCrossFruit(out string code, Dornebex.Noah.Portable.NoahWebService.ResearchPlantCrossFruit data) {
            return base.Channel.SaveResearchPlantCrossFruit(out code, data);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchInfo LoadResearchInfo(System.Guid idResearch) {
            return base.Channel.LoadResearchInfo(idResearch);
        }
        
        public bool SetResearchSowingOrder(System.Guid idResearch, Dornebex.Noah.Portable.NoahWebService.ResearchSowingOrder sowingOrder, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.SetResearchSowingOrder(idResearch, sowingOrder, cancelSignal);
        }
        
        public System.Nullable<System.Guid> GetResearchPlantCrossIdAccession(System.Guid idResearchPlant) {
            return base.Channel.GetResearchPlantCrossIdAccession(idResearchPlant);
        }
        
        public bool DeleteTypeBusinessState(System.Guid id) {
            return base.Channel.DeleteTypeBusinessState(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeBusinessState LoadTypeBusinessState(System.Guid id) {
            return base.Channel.LoadTypeBusinessState(id);
        }
        
        public bool SaveTypeBusinessState(Dornebex.Noah.Portable.NoahWebService.TypeBusinessState typeBusinessState) {
            return base.Channel.SaveTypeBusinessState(typeBusinessState);
        }
        
        public System.Guid[] ListTypesBusinessStates() {
            return base.Channel.ListTypesBusinessStates();
        }
        
        public bool DeleteClientContact(System.Guid id) {
            return base.Channel.DeleteClientContact(id);
        }
        
        public System.Guid[] ListClientContacts(System.Guid idClient) {
            return base.Channel.ListClientContacts(idClient);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ClientContact LoadClientContact(System.Guid id) {
            return base.Channel.LoadClientContact(id);
        }
        
        public bool SaveClientContact(Dornebex.Noah.Portable.NoahWebService.ClientContact clientContact) {
            return base.Channel.SaveClientContact(clientContact);
        }
        
        public bool DeleteAccessionBusinessStateClientTarget(System.Guid id) {
            return base.Channel.DeleteAccessionBusinessStateClientTarget(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionBusinessStateClientTarget LoadAccessionBusinessStateClientTarget(System.Guid id) {
            return base.Channel.LoadAccessionBusinessStateClientTarget(id);
        }
        
        public bool SaveAccessionBusinessStateClientTarget(Dornebex.Noah.Portable.NoahWebService.AccessionBusinessStateClientTarget target) {
            return base.Channel.SaveAccessionBusinessStateClientTarget(target);
        }
        
        public bool DeletePackingList(System.Guid id) {
            return base.Channel.DeletePackingList(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PackingList LoadPackingListByIdInvoice(System.Guid idInvoice) {
            return base.Channel.LoadPackingListByIdInvoice(idInvoice);
        }
        
        public bool SavePackingList(Dornebex.Noah.Portable.NoahWebService.PackingList packing) {
            return base.Channel.SavePackingList(packing);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PathogenSpecies LoadPathogenSpecies(System.Guid id) {
            return base.Channel.LoadPathogenSpecies(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PathogenSpecies LoadPathogenSpeciesByData(System.Guid idPathogen, System.Guid idSpecies) {
            return base.Channel.LoadPathogenSpeciesByData(idPathogen, idSpecies);
        }
        
        public bool DeletePathogen(System.Guid id) {
            return base.Channel.DeletePathogen(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Pathogen LoadPathogen(System.Guid id) {
            return base.Channel.LoadPathogen(id);
        }
        
        public bool SavePathogen(Dornebex.Noah.Portable.NoahWebService.Pathogen pathogen) {
            return base.Channel.SavePathogen(pathogen);
        }
        
        public System.Guid[] ListPathogens() {
            return base.Channel.ListPathogens();
        }
        
        public bool ExistsAccessionsCurrentBusinessState(System.Guid idAccession, System.Guid idCountry, System.Guid idState) {
            return base.Channel.ExistsAccessionsCurrentBusinessState(idAccession, idCountry, idState);
        }
        
        public bool DeleteAccessionBusinessState(System.Guid id) {
            return base.Channel.DeleteAccessionBusinessState(id);
        }
        
        public System.Guid[] ListAccessionsWithForecast(System.Guid idCompany, System.Nullable<System.Guid> idClient) {
            return base.Channel.ListAccessionsWithForecast(idCompany, idClient);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.AccessionBusinessState LoadAccessionBusinessState(System.Guid id) {
            return base.Channel.LoadAccessionBusinessState(id);
        }
        
        public bool SaveAccessionBusinessState(Dornebex.Noah.Portable.NoahWebService.AccessionBusinessState accessionBusinessState) {
            return base.Channel.SaveAccessionBusinessState(accessionBusinessState);
        }
        
        public System.Data.DataTable ExecuteQuery(string sql, System.Guid[] guids, string[] strings, System.DateTime[] dates, long[] integers, decimal[] decimals) {
            return base.Channel.ExecuteQuery(sql, guids, strings, dates, integers, decimals);
        }
        
        public System.Data.DataSet ExecuteQueryCancellable(string sql, System.Guid[] guids, string[] strings, System.DateTime[] dates, long[] integers, decimal[] decimals, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.ExecuteQueryCancellable(sql, guids, strings, dates, integers, decimals, cancelSignal);
        }
        
        public bool DeleteTypeAbioticStress(System.Guid id) {
            return base.Channel.DeleteTypeAbioticStress(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeAbioticStress LoadTypeAbioticStress(System.Guid id) {
            return base.Channel.LoadTypeAbioticStress(id);
        }
        
        public bool SaveTypeAbioticStress(Dornebex.Noah.Portable.NoahWebService.TypeAbioticStress typeAbioticStress) {
            return base.Channel.SaveTypeAbioticStress(typeAbioticStress);
        }
        
        public System.Guid[] ListTypesAbioticStresses() {
            return base.Channel.ListTypesAbioticStresses();
        }
        
        public bool DeleteProviderQualityOfService(System.Guid id) {
            return base.Channel.DeleteProviderQualityOfService(id);
        }
        
        public System.Guid[] ListProviderQualityOfService(System.Guid idProvider) {
            return base.Channel.ListProviderQualityOfService(idProvider);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProviderQualityOfService LoadProviderQualityOfService(System.Guid id) {
            return base.Channel.LoadProviderQualityOfService(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProviderQualityOfService LoadCurrentProviderQualityOfService(System.Guid idProvider) {
            return base.Channel.LoadCurrentProviderQualityOfService(idProvider);
        }
        
        public bool SaveProviderQualityOfService(Dornebex.Noah.Portable.NoahWebService.ProviderQualityOfService data) {
            return base.Channel.SaveProviderQualityOfService(data);
        }
        
        public bool DeleteProviderDocumentation(System.Guid id) {
            return base.Channel.DeleteProviderDocumentation(id);
        }
        
        public System.Guid[] ListProviderDocumentation(System.Guid idProvider) {
            return base.Channel.ListProviderDocumentation(idProvider);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProviderDocumentation LoadProviderDocumentation(System.Guid id) {
            return base.Channel.LoadProviderDocumentation(id);
        }
        
        public bool SaveProviderDocumentation(Dornebex.Noah.Portable.NoahWebService.ProviderDocumentation providerDocumentation) {
            return base.Channel.SaveProviderDocumentation(providerDocumentation);
        }

        public bool AddInvoiceItemEnvelopeCode(out System.Nullable<System.Guid> existingIdInvoice, out string invoiceCode, System.Guid idInvoice, System.Guid idInvoiceItem, string code, bool doExtraction, Dornebex.Noah.Portable.NoahWebService.PackageExtraction extractionToDo) {
            return base.Channel.AddInvoiceItemEnvelopeCode(out existingIdInvoice, out invoiceCode, idInvoice, idInvoiceItem, code, doExtraction, extractionToDo);
        }
        
        public bool DeleteInvoiceItemEnvelopeCode(System.Guid idInvoiceItem, string envelopeCode) {
            return base.Channel.DeleteInvoiceItemEnvelopeCode(idInvoiceItem, envelopeCode);
        }
        
        public bool DeleteInvoice(System.Guid id) {
            return base.Channel.DeleteInvoice(id);
        }
        
        public System.Nullable<System.Guid>[] GetInvoiceIds(string[] codes) {
            return base.Channel.GetInvoiceIds(codes);
        }
        
        public bool GetIsLastInvoice(System.Guid id) {
            return base.Channel.GetIsLastInvoice(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListInvoicesAdvanced(Dornebex.Noah.Portable.NoahWebService.InvoiceFilter filter) {
            return base.Channel.ListInvoicesAdvanced(filter);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListAccessionsSentAdvanced(Dornebex.Noah.Portable.NoahWebService.AccessionSentFilter filter) {
            return base.Channel.ListAccessionsSentAdvanced(filter);
        }
        
        public System.Guid[] ListInvoices(out int totalItems, Dornebex.Noah.Portable.NoahWebService.InvoiceState[] states, System.Nullable<bool> deleted, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListInvoices(out totalItems, states, deleted, requestPage);
        }
        
        public System.Guid[] ListClientsVarietyInvoices(System.Guid idVariety, Dornebex.Noah.Portable.NoahWebService.InvoiceState[] states, System.Nullable<bool> deleted) {
            return base.Channel.ListClientsVarietyInvoices(idVariety, states, deleted);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Invoice LoadInvoice(System.Guid id) {
            return base.Channel.LoadInvoice(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Invoice LoadInvoiceFull(System.Guid id) {
            return base.Channel.LoadInvoiceFull(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InvoiceInfo LoadInvoiceInfo(System.Guid idInvoice) {
            return base.Channel.LoadInvoiceInfo(idInvoice);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InvoiceItem LoadInvoiceItem(System.Guid idInvoiceItem) {
            return base.Channel.LoadInvoiceItem(idInvoiceItem);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InvoiceAccessionItem LoadInvoiceAccessionItem(System.Guid idInvoiceAccessionItem) {
            return base.Channel.LoadInvoiceAccessionItem(idInvoiceAccessionItem);
        }
        
        public bool SaveInvoiceFull(out string errorMessage, Dornebex.Noah.Portable.NoahWebService.Invoice invoice, System.Nullable<System.DateTime> extractionsDate) {
            return base.Channel.SaveInvoiceFull(out errorMessage, invoice, extractionsDate);
        }
        
        public System.Guid[] ListInvoiceMessages(System.Guid idInvoice) {
            return base.Channel.ListInvoiceMessages(idInvoice);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InvoiceMessage LoadInvoiceMessage(System.Guid id) {
            return base.Channel.LoadInvoiceMessage(id);
        }
        
        public bool CreateInvoiceMessage(Dornebex.Noah.Portable.NoahWebService.InvoiceMessage invoiceMessage) {
            return base.Channel.CreateInvoiceMessage(invoiceMessage);
        }
        
        public bool InvoiceItemIsEditableIfAtInvoiceState(System.Guid idInvoiceItem) {
            return base.Channel.InvoiceItemIsEditableIfAtInvoiceState(idInvoiceItem);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.GerminationItem LoadGerminationItem(System.Guid id) {
            return base.Channel.LoadGerminationItem(id);
        }
        
        public bool SaveGermination(Dornebex.Noah.Portable.NoahWebService.Germination germination, Dornebex.Noah.Portable.NoahWebService.GerminationReferenceTable referenceTable, System.Nullable<System.Guid> idReferencedTable) {
            return base.Channel.SaveGermination(germination, referenceTable, idReferencedTable);
        }
        
        public bool SaveGerminationItem(Dornebex.Noah.Portable.NoahWebService.GerminationItem germinationItem) {
            return base.Channel.SaveGerminationItem(germinationItem);
        }
        
        public bool SaveGerminationItemExtraction(Dornebex.Noah.Portable.NoahWebService.GerminationItemExtraction germinationItemExtraction) {
            return base.Channel.SaveGerminationItemExtraction(germinationItemExtraction);
        }
        
        public bool DeleteMarket(System.Guid id) {
            return base.Channel.DeleteMarket(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Market LoadMarket(System.Guid id) {
            return base.Channel.LoadMarket(id);
        }
        
        public bool SaveMarket(Dornebex.Noah.Portable.NoahWebService.Market market) {
            return base.Channel.SaveMarket(market);
        }
        
        public System.Guid[] ListMarkets() {
            return base.Channel.ListMarkets();
        }
        
        public bool DeletePlateGermplasm(System.Guid id) {
            return base.Channel.DeletePlateGermplasm(id);
        }
        
        public System.Guid[] ListPlateGermplasms(System.Guid idPlate) {
            return base.Channel.ListPlateGermplasms(idPlate);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.PlateGermplasm LoadPlateGermplasm(System.Guid id) {
            return base.Channel.LoadPlateGermplasm(id);
        }
        
        public bool SavePlateGermplasm(Dornebex.Noah.Portable.NoahWebService.PlateGermplasm id) {
            return base.Channel.SavePlateGermplasm(id);
        }
        
        public System.Guid CreateProductionRootDirectory(System.Guid idProduction) {
            return base.Channel.CreateProductionRootDirectory(idProduction);
        }
        
        public bool DeleteProduction(System.Guid id) {
            return base.Channel.DeleteProduction(id);
        }
        
        public bool DeleteProductionDirectory(System.Guid id) {
            return base.Channel.DeleteProductionDirectory(id);
        }
        
        public System.Guid[] ListProductions(out int totalItems, System.Nullable<System.Guid> idSpecies, Dornebex.Noah.Portable.NoahWebService.RequestPage page, Dornebex.Noah.Portable.NoahWebService.ProductionState[] states) {
            return base.Channel.ListProductions(out totalItems, idSpecies, page, states);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListProductionsAdvanced(Dornebex.Noah.Portable.NoahWebService.ProductionFilter filter) {
            return base.Channel.ListProductionsAdvanced(filter);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Production LoadProduction(System.Guid id) {
            return base.Channel.LoadProduction(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Production LoadProductionByCode(string code) {
            return base.Channel.LoadProductionByCode(code);
        }
        
        public string[] ListProductionsCodeStartsWith(out int total, string startsWith, int limit) {
            return base.Channel.ListProductionsCodeStartsWith(out total, startsWith, limit);
        }
        
        public bool SaveProduction(Dornebex.Noah.Portable.NoahWebService.Production production) {
            return base.Channel.SaveProduction(production);
        }
        
        public bool DeleteProductionEntry(System.Guid id) {
            return base.Channel.DeleteProductionEntry(id);
        }
        
        public System.Guid[] ListProductionEntries(System.Guid idProduction) {
            return base.Channel.ListProductionEntries(idProduction);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProductionEntry LoadProductionEntry(System.Guid id) {
            return base.Channel.LoadProductionEntry(id);
        }
        
        public bool SaveProductionEntry(Dornebex.Noah.Portable.NoahWebService.ProductionEntry productionEntry) {
            return base.Channel.SaveProductionEntry(productionEntry);
        }
        
        public bool DeleteProductionAccessionExtraction(System.Guid id) {
            return base.Channel.DeleteProductionAccessionExtraction(id);
        }
        
        public System.Guid[] ListProductionAccessionExtractions(System.Guid idProductionAccession) {
            return base.Channel.ListProductionAccessionExtractions(idProductionAccession);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProductionAccessionExtraction LoadProductionAccessionExtraction(System.Guid id) {
            return base.Channel.LoadProductionAccessionExtraction(id);
        }
        
        public bool SaveProductionAccessionExtraction(Dornebex.Noah.Portable.NoahWebService.ProductionAccessionExtraction productionAccessionExtraction) {
            return base.Channel.SaveProductionAccessionExtraction(productionAccessionExtraction);
        }
        
        public bool DeleteProductionAccession(System.Guid id) {
            return base.Channel.DeleteProductionAccession(id);
        }
        
        public System.Guid[] ListProductionAccessions(System.Guid idProduction) {
            return base.Channel.ListProductionAccessions(idProduction);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListProductionAccessionsAdvanced(Dornebex.Noah.Portable.NoahWebService.ProductionAccessionFilter filter) {
            return base.Channel.ListProductionAccessionsAdvanced(filter);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProductionAccession LoadProductionAccession(System.Guid id) {
            return base.Channel.LoadProductionAccession(id);
        }
        
        public bool SaveProductionAccession(Dornebex.Noah.Portable.NoahWebService.ProductionAccession productionAccession) {
            return base.Channel.SaveProductionAccession(productionAccession);
        }
        
        public System.Guid CreateProductionOrderRootDirectory(System.Guid idProductionOrder) {
            return base.Channel.CreateProductionOrderRootDirectory(idProductionOrder);
        }
        
        public bool DeleteProductionOrderPackage(System.Guid id) {
            return base.Channel.DeleteProductionOrderPackage(id);
        }
        
        public bool DeleteProductionOrderDirectory(System.Guid id) {
            return base.Channel.DeleteProductionOrderDirectory(id);
        }
        
        public System.Guid[] ListProductionOrders(out int totalItems, System.Nullable<System.Guid> idSpecies, Dornebex.Noah.Portable.NoahWebService.ProductionOrderState[] states, Dornebex.Noah.Portable.NoahWebService.RequestPage page) {
            return base.Channel.ListProductionOrders(out totalItems, idSpecies, states, page);
        }
        
        public System.Guid[] ListProductionOrderPackages(System.Guid idProductionOrder) {
            return base.Channel.ListProductionOrderPackages(idProductionOrder);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListProductionOrdersAdvanced(Dornebex.Noah.Portable.NoahWebService.ProductionOrderFilter filter) {
            return base.Channel.ListProductionOrdersAdvanced(filter);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProductionOrder LoadProductionOrder(System.Guid id) {
            return base.Channel.LoadProductionOrder(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProductionOrderInfo LoadProductionOrderInfo(System.Guid id) {
            return base.Channel.LoadProductionOrderInfo(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ProductionOrderPackage LoadProductionOrderPackage(System.Guid id) {
            return base.Channel.LoadProductionOrderPackage(id);
        }
        
        public bool SaveProductionOrder(out string errorMessage, Dornebex.Noah.Portable.NoahWebService.ProductionOrder productionOrder, System.Guid[] idsAccessions) {
            return base.Channel.SaveProductionOrder(out errorMessage, productionOrder, idsAccessions);
        }
        
        public bool SaveProductionOrderPackage(out string errorMessage, Dornebex.Noah.Portable.NoahWebService.ProductionOrderPackage productionOrderPackage) {
            return base.Channel.SaveProductionOrderPackage(out errorMessage, productionOrderPackage);
        }
        
        public bool DeleteIncidence(System.Guid id) {
            return base.Channel.DeleteIncidence(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Incidence LoadIncidence(System.Guid id) {
            return base.Channel.LoadIncidence(id);
        }
        
        public bool SaveIncidence(Dornebex.Noah.Portable.NoahWebService.Incidence incidence, bool addReferences) {
            return base.Channel.SaveIncidence(incidence, addReferences);
        }
        
        public System.Guid[] ListIncidences(System.Guid idScope, System.Nullable<bool> resolved) {
            return base.Channel.ListIncidences(idScope, resolved);
        }
        
        public System.Guid CreatePlateRootDirectory(System.Guid idPlate) {
            return base.Channel.CreatePlateRootDirectory(idPlate);
        }
        
        public string[] ListPlatesCodeStartsWith(out int total, string startsWith, int limit) {
            return base.Channel.ListPlatesCodeStartsWith(out total, startsWith, limit);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListPlatesAdvanced(Dornebex.Noah.Portable.NoahWebService.PlateFilter filter) {
            return base.Channel.ListPlatesAdvanced(filter);
        }
        
        public bool DeletePlate(System.Guid id) {
            return base.Channel.DeletePlate(id);
        }
        
        public System.Nullable<System.Guid> GetIdPlateFromCode(string code) {
            return base.Channel.GetIdPlateFromCode(code);
        }
        
        public System.Guid[] ListPlates(out int totalItems, System.Nullable<System.Guid> idExperimentTask, Dornebex.Noah.Portable.NoahWebService.PlateStateType[] states, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListPlates(out totalItems, idExperimentTask, states, requestPage);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Plate LoadPlate(System.Guid id) {
            return base.Channel.LoadPlate(id);
        }
        
        public bool SavePlate(out string code, Dornebex.Noah.Portable.NoahWebService.Plate id) {
            return base.Channel.SavePlate(out code, id);
        }
        
        public bool DeleteTypePlate(System.Guid id) {
            return base.Channel.DeleteTypePlate(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypePlate LoadTypePlate(System.Guid id) {
            return base.Channel.LoadTypePlate(id);
        }
        
        public bool SaveTypePlate(Dornebex.Noah.Portable.NoahWebService.TypePlate typePlate) {
            return base.Channel.SaveTypePlate(typePlate);
        }
        
        public System.Guid[] ListTypesPlate(bool onlyEnabled) {
            return base.Channel.ListTypesPlate(onlyEnabled);
        }
        
        public bool DeleteTypeGermination(System.Guid id) {
            return base.Channel.DeleteTypeGermination(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeGermination LoadTypeGermination(System.Guid id) {
            return base.Channel.LoadTypeGermination(id);
        }
        
        public bool SaveTypeGermination(Dornebex.Noah.Portable.NoahWebService.TypeGermination typeGermination) {
            return base.Channel.SaveTypeGermination(typeGermination);
        }
        
        public System.Guid[] ListTypesGermination() {
            return base.Channel.ListTypesGermination();
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CodePattern LoadCodePattern(Dornebex.Noah.Portable.NoahWebService.CodePatternType type) {
            return base.Channel.LoadCodePattern(type);
        }
        
        public bool SaveCodePattern(Dornebex.Noah.Portable.NoahWebService.CodePattern codePattern) {
            return base.Channel.SaveCodePattern(codePattern);
        }
        
        public bool CheckCodePatternRestriction(Dornebex.Noah.Portable.NoahWebService.CodePatternType type, string scope, System.Tuple<string,string>[] parameters) {
            return base.Channel.CheckCodePatternRestriction(type, scope, parameters);
        }
        
        public System.Tuple<string,string>[] RunCodePattern(Dornebex.Noah.Portable.NoahWebService.CodePatternType type, System.Tuple<string,string>[] parameters, bool saveTokens) {
            return base.Channel.RunCodePattern(type, parameters, saveTokens);
        }
        
        public bool DeleteArea(System.Guid id) {
            return base.Channel.DeleteArea(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Area LoadArea(System.Guid id) {
            return base.Channel.LoadArea(id);
        }
        
        public bool SaveArea(Dornebex.Noah.Portable.NoahWebService.Area area) {
            return base.Channel.SaveArea(area);
        }
        
        public System.Guid[] ListAreas() {
            return base.Channel.ListAreas();
        }
        
        public System.Guid CreateDenominationCountryRootDirectory(System.Guid idDenominationCountry) {
            return base.Channel.CreateDenominationCountryRootDirectory(idDenominationCountry);
        }
        
        public bool DeleteDenominationCountry(System.Guid id) {
            return base.Channel.DeleteDenominationCountry(id);
        }
        
        public bool DeleteDenominationCountryDirectory(System.Guid idDenominationCountry) {
            return base.Channel.DeleteDenominationCountryDirectory(idDenominationCountry);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DenominationCountry LoadDenominationCountry(System.Guid id) {
            return base.Channel.LoadDenominationCountry(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.DenominationCountry SaveDenominationCountry(Dornebex.Noah.Portable.NoahWebService.DenominationCountry denominationCountry) {
            return base.Channel.SaveDenominationCountry(denominationCountry);
        }
        
        public System.Guid[] ListDenominationsCountries(System.Guid idDenomination) {
            return base.Channel.ListDenominationsCountries(idDenomination);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListDenominationsCountriesAdvanced(Dornebex.Noah.Portable.NoahWebService.DenominationCountryFilter filter) {
            return base.Channel.ListDenominationsCountriesAdvanced(filter);
        }
        
        public System.Guid CreateCompanyDataRootDirectory(System.Guid idDataDefinition) {
            return base.Channel.CreateCompanyDataRootDirectory(idDataDefinition);
        }
        
        public bool DeleteDenomination(System.Guid id) {
            return base.Channel.DeleteDenomination(id);
        }
        
        public bool DeleteCompanyDataDirectory(System.Guid idDataDefinition) {
            return base.Channel.DeleteCompanyDataDirectory(idDataDefinition);
        }
        
        public System.Nullable<System.Guid>[] GetDenominationIds(string[] codes) {
            return base.Channel.GetDenominationIds(codes);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Denomination LoadDenomination(System.Guid id) {
            return base.Channel.LoadDenomination(id);
        }
        
        public bool SaveDenomination(Dornebex.Noah.Portable.NoahWebService.Denomination denomination) {
            return base.Channel.SaveDenomination(denomination);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListDenominations(Dornebex.Noah.Portable.NoahWebService.DenominationFilter filter) {
            return base.Channel.ListDenominations(filter);
        }
        
        public bool DeleteEntryPlantLocation(System.Guid id) {
            return base.Channel.DeleteEntryPlantLocation(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.EntryPlantLocation LoadEntryPlantLocation(System.Guid id) {
            return base.Channel.LoadEntryPlantLocation(id);
        }
        
        public bool SaveEntryPlantLocation(Dornebex.Noah.Portable.NoahWebService.EntryPlantLocation entryPlantLocation) {
            return base.Channel.SaveEntryPlantLocation(entryPlantLocation);
        }
        
        public System.Guid[] ListEntryPlantLocations(System.Guid idEntryPlant) {
            return base.Channel.ListEntryPlantLocations(idEntryPlant);
        }
        
        public bool DeleteLocation(System.Guid id) {
            return base.Channel.DeleteLocation(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Location LoadLocation(System.Guid id) {
            return base.Channel.LoadLocation(id);
        }
        
        public bool SaveLocation(Dornebex.Noah.Portable.NoahWebService.Location location) {
            return base.Channel.SaveLocation(location);
        }
        
        public System.Guid[] ListLocations() {
            return base.Channel.ListLocations();
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Location[] ListLocationsLoaded() {
            return base.Channel.ListLocationsLoaded();
        }
        
        public bool DeleteRole(System.Guid id) {
            return base.Channel.DeleteRole(id);
        }
        
        public System.Guid[] ListRoles() {
            return base.Channel.ListRoles();
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Role LoadRole(System.Guid id) {
            return base.Channel.LoadRole(id);
        }
        
        public bool SaveRole(Dornebex.Noah.Portable.NoahWebService.Role role) {
            return base.Channel.SaveRole(role);
        }
        
        public bool DeleteEntryPlant(System.Guid id) {
            return base.Channel.DeleteEntryPlant(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.EntryPlant LoadEntryPlant(System.Guid id) {
            return base.Channel.LoadEntryPlant(id);
        }
        
        public bool SaveEntryPlant(Dornebex.Noah.Portable.NoahWebService.EntryPlant entryPlant) {
            return base.Channel.SaveEntryPlant(entryPlant);
        }
        
        public System.Guid[] ListEntryPlants(System.Guid idEntry) {
            return base.Channel.ListEntryPlants(idEntry);
        }
        
        public System.Nullable<System.Guid> GetEntryPlantLastLocation(System.Guid idEntryPlant) {
            return base.Channel.GetEntryPlantLastLocation(idEntryPlant);
        }
        
        public bool DeleteUserCustomData(System.Guid id) {
            return base.Channel.DeleteUserCustomData(id);
        }
        
        public System.Guid[] GetUserCustomDataId(System.Guid idUser, Dornebex.Noah.Portable.NoahWebService.UserCustomDataType type, System.Nullable<System.Guid> idGroup) {
            return base.Channel.GetUserCustomDataId(idUser, type, idGroup);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.UserCustomData LoadUserCustomData(System.Guid id) {
            return base.Channel.LoadUserCustomData(id);
        }
        
        public bool SaveUserCustomData(Dornebex.Noah.Portable.NoahWebService.UserCustomData userCustomData) {
            return base.Channel.SaveUserCustomData(userCustomData);
        }
        
        public System.Guid[] ListUserCustomData(Dornebex.Noah.Portable.NoahWebService.UserCustomDataType type, System.Nullable<System.Guid> idGroup) {
            return base.Channel.ListUserCustomData(type, idGroup);
        }
        
        public System.Guid[] ListUserCustomDataAdvanced(System.Guid idUser, Dornebex.Noah.Portable.NoahWebService.UserCustomDataType type, System.Nullable<System.Guid> idGroup) {
            return base.Channel.ListUserCustomDataAdvanced(idUser, type, idGroup);
        }
        
        public bool DeleteVarietyZ(System.Guid id) {
            return base.Channel.DeleteVarietyZ(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.VarietyZ LoadVarietyZ(System.Guid id) {
            return base.Channel.LoadVarietyZ(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.VarietyZ LoadVarietyZByCode(string code) {
            return base.Channel.LoadVarietyZByCode(code);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.VarietyZInfo LoadVarietyZInfo(System.Guid id) {
            return base.Channel.LoadVarietyZInfo(id);
        }
        
        public bool SaveVarietyZ(Dornebex.Noah.Portable.NoahWebService.VarietyZ varietyZ) {
            return base.Channel.SaveVarietyZ(varietyZ);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ListResult ListVarietiesZ(Dornebex.Noah.Portable.NoahWebService.VarietyZFilter filter) {
            return base.Channel.ListVarietiesZ(filter);
        }
        
        public string[] ListVarietiesZCodeStartsWith(out int total, System.Nullable<System.Guid> idSpecies, string startsWith, int limit) {
            return base.Channel.ListVarietiesZCodeStartsWith(out total, idSpecies, startsWith, limit);
        }
        
        public System.Guid[] ListVarietyZDenominations(System.Guid idVariety, bool onlyEnabled) {
            return base.Channel.ListVarietyZDenominations(idVariety, onlyEnabled);
        }
        
        public System.Guid[] ListVarietyZAccessions(System.Guid idVariety) {
            return base.Channel.ListVarietyZAccessions(idVariety);
        }
        
        public bool DeleteVarietyPrice(System.Guid id) {
            return base.Channel.DeleteVarietyPrice(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.VarietyPrice LoadVarietyPrice(System.Guid id) {
            return base.Channel.LoadVarietyPrice(id);
        }
        
        public bool SaveVarietyPrice(Dornebex.Noah.Portable.NoahWebService.VarietyPrice varietyPrice) {
            return base.Channel.SaveVarietyPrice(varietyPrice);
        }
        
        public System.Guid[] ListVarietyPrices(System.Guid idVariety) {
            return base.Channel.ListVarietyPrices(idVariety);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CurrentVersion GetCurrentVersion(string company) {
            return base.Channel.GetCurrentVersion(company);
        }

        public byte[] DownloadCurrentVersion(string company, string versionName, long offset) {
            return base.Channel.DownloadCurrentVersion(company, versionName, offset);
        }

        public void DownloadCurrentVersionPartial(string company, string versionName, string[] files, int chunkSize, System.Guid idCancelSignal) {
            base.Channel.DownloadCurrentVersionPartial(company, versionName, files, chunkSize, idCancelSignal);
        }

        public System.Guid CreateTrialRootDirectory(System.Guid idTrial) {
            return base.Channel.CreateTrialRootDirectory(idTrial);
        }
        
        public bool Login(string login1, string password, System.Guid idCompany, System.Guid serviceId) {
            return base.Channel.Login(login1, password, idCompany, serviceId);
        }

        public string LoginSecure(out System.Guid idUser, string login, System.Guid idCompany) {
            return base.Channel.LoginSecure(out idUser, login, idCompany);
        }
        
        public void Logout() {
            base.Channel.Logout();
        }
        
        public bool KeepAlive() {
            return base.Channel.KeepAlive();
        }
        
        public string GetDLLVersion() {
            return base.Channel.GetDLLVersion();
        }
        
        public void InvalidateGlobalCacheDependency(string[] cacheDependencies) {
            base.Channel.InvalidateGlobalCacheDependency(cacheDependencies);
        }
        
        public void AddEventSubscriptions(Dornebex.Noah.Portable.NoahWebService.EventSubscription[] events, bool isPartial) {
            base.Channel.AddEventSubscriptions(events, isPartial);
        }
        
        public void RemoveEventSubscriptions(Dornebex.Noah.Portable.NoahWebService.EventSubscription[] events) {
            base.Channel.RemoveEventSubscriptions(events);
        }
        
        public string[] SetSessionParameters(string[] keyValues) {
            return base.Channel.SetSessionParameters(keyValues);
        }

        public byte[] CallPluginAPI(string methodName, byte[] data) {
            return base.Channel.CallPluginAPI(methodName, data);
        }
        
        public bool DeleteTypeTag(System.Guid id, bool force) {
            return base.Channel.DeleteTypeTag(id, force);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.TypeTag LoadTypeTag(System.Guid id) {
            return base.Channel.LoadTypeTag(id);
        }
        
        public bool SaveTypeTag(Dornebex.Noah.Portable.NoahWebService.TypeTag typeTag) {
            return base.Channel.SaveTypeTag(typeTag);
        }
        
        public System.Guid[] ListTypeTag(Dornebex.Noah.Portable.NoahWebService.TagScope scope) {
            return base.Channel.ListTypeTag(scope);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.CalendarEvent[] ListCalendarEvent(System.Nullable<int> year, System.Nullable<int> month, System.Nullable<int> day, System.Nullable<System.DateTime> from, System.Nullable<System.DateTime> to, string[] tableRelated, System.Guid[] idsRelated, string[] columnRelated) {
            return base.Channel.ListCalendarEvent(year, month, day, from, to, tableRelated, idsRelated, columnRelated);
        }
        
        public bool DeleteUserNotification(System.Guid id) {
            return base.Channel.DeleteUserNotification(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.UserNotification LoadUserNotification(System.Guid id) {
            return base.Channel.LoadUserNotification(id);
        }
        
        public bool SaveUserNotification(Dornebex.Noah.Portable.NoahWebService.UserNotification data) {
            return base.Channel.SaveUserNotification(data);
        }
        
        public System.Guid[] ListUserNotifications(out int totalItems, System.Guid idUser, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListUserNotifications(out totalItems, idUser, requestPage);
        }
        
        public bool DeleteUserNotificationSubscription(System.Guid id) {
            return base.Channel.DeleteUserNotificationSubscription(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.UserNotificationSubscription LoadUserNotificationSubscription(System.Guid id) {
            return base.Channel.LoadUserNotificationSubscription(id);
        }
        
        public bool SaveUserNotificationSubscription(Dornebex.Noah.Portable.NoahWebService.UserNotificationSubscription data) {
            return base.Channel.SaveUserNotificationSubscription(data);
        }
        
        public System.Guid[] ListUserNotificationSubscriptions(System.Guid idUser, System.Nullable<bool> isEnabled) {
            return base.Channel.ListUserNotificationSubscriptions(idUser, isEnabled);
        }

        public System.Guid CreateExperimentTaskRootDirectory(System.Guid idExperimentTask) {
            return base.Channel.CreateExperimentTaskRootDirectory(idExperimentTask);
        }
        
        public bool DeleteExperimentTask(System.Guid id) {
            return base.Channel.DeleteExperimentTask(id);
        }

        public bool DeleteExperimentTaskDirectory(System.Guid id) {
            return base.Channel.DeleteExperimentTaskDirectory(id);
        }

        public bool DeleteExperimentTaskAccessions(System.Guid[] ids, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.DeleteExperimentTaskAccessions(ids, idCancelSignal);
        }

        public bool DeleteExperimentTaskEntries(System.Guid[] ids, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.DeleteExperimentTaskEntries(ids, idCancelSignal);
        }

        public bool DeleteExperimentTaskGeneticDistance(System.Guid[] ids, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.DeleteExperimentTaskGeneticDistance(ids, idCancelSignal);
        }

        public Dornebex.Noah.Portable.NoahWebService.ExperimentTask LoadExperimentTask(System.Guid id) {
            return base.Channel.LoadExperimentTask(id);
        }

        public Dornebex.Noah.Portable.NoahWebService.ExperimentTaskInfo LoadExperimentTaskInfo(System.Guid id) {
            return base.Channel.LoadExperimentTaskInfo(id);
        }

        public Dornebex.Noah.Portable.NoahWebService.ExperimentTaskAccession LoadExperimentTaskAccession(System.Guid id) {
            return base.Channel.LoadExperimentTaskAccession(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ExperimentTaskEntry LoadExperimentTaskEntry(System.Guid id) {
            return base.Channel.LoadExperimentTaskEntry(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ExperimentTaskGeneticDistance LoadExperimentTaskGeneticDistance(System.Guid id, bool includeInputData, bool includeOutputData, bool includeExtraData) {
            return base.Channel.LoadExperimentTaskGeneticDistance(id, includeInputData, includeOutputData, includeExtraData);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ExperimentTaskPrevious LoadExperimentTaskPrevious(System.Guid idExperimentTask, System.Guid idPrevious) {
            return base.Channel.LoadExperimentTaskPrevious(idExperimentTask, idPrevious);
        }
        
        public bool SaveExperimentTask(Dornebex.Noah.Portable.NoahWebService.ExperimentTask data) {
            return base.Channel.SaveExperimentTask(data);
        }
        
        public bool SaveExperimentTaskAccession(Dornebex.Noah.Portable.NoahWebService.ExperimentTaskAccession data) {
            return base.Channel.SaveExperimentTaskAccession(data);
        }

        public bool SaveExperimentTaskEntry(Dornebex.Noah.Portable.NoahWebService.ExperimentTaskEntry data) {
            return base.Channel.SaveExperimentTaskEntry(data);
        }

        public bool SaveExperimentTaskGeneticDistance(Dornebex.Noah.Portable.NoahWebService.ExperimentTaskGeneticDistance data, System.Nullable<System.Guid> idCancelSignal) {
            return base.Channel.SaveExperimentTaskGeneticDistance(data, idCancelSignal);
        }

        public System.Guid[] ListExperimentTasks(out int totalItems, System.Nullable<System.Guid> idExperimentTask, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListExperimentTasks(out totalItems, idExperimentTask, requestPage);
        }
        
        public System.Guid[] ListExperimentTaskAccessions(System.Guid idExperimentTask) {
            return base.Channel.ListExperimentTaskAccessions(idExperimentTask);
        }

        public System.Guid[] ListExperimentTaskEntries(System.Guid idExperimentTask) {
            return base.Channel.ListExperimentTaskEntries(idExperimentTask);
        }

        public System.Guid[] ListExperimentTaskGeneticDistance(System.Guid idExperimentTask) {
            return base.Channel.ListExperimentTaskGeneticDistance(idExperimentTask);
        }

        public System.Guid[][] ListExperimentTaskTree(System.Nullable<System.Guid> idExperimentTaskRoot) {
            return base.Channel.ListExperimentTaskTree(idExperimentTaskRoot);
        }
        
        public System.Guid[] ListExperimentTaskAcessionsDataDefinitionsWithData(System.Guid idExperimentTask) {
            return base.Channel.ListExperimentTaskAcessionsDataDefinitionsWithData(idExperimentTask);
        }
        
        public System.Guid[] ListExperimentTaskEntriesDataDefinitionsWithData(System.Guid idExperimentTask) {
            return base.Channel.ListExperimentTaskEntriesDataDefinitionsWithData(idExperimentTask);
        }
        
        public bool DeleteStockItemChange(System.Guid id) {
            return base.Channel.DeleteStockItemChange(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockItemChange LoadStockItemChange(System.Guid id) {
            return base.Channel.LoadStockItemChange(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockItemChange SaveStockItemChange(Dornebex.Noah.Portable.NoahWebService.StockItemChange stockItemChange) {
            return base.Channel.SaveStockItemChange(stockItemChange);
        }
        
        public System.Guid[] ListStockItemChanges(out int totalItems, System.Guid idStockItem, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListStockItemChanges(out totalItems, idStockItem, requestPage);
        }
        
        public System.Guid CreateStockOrderRootDirectory(System.Guid idStockOrder) {
            return base.Channel.CreateStockOrderRootDirectory(idStockOrder);
        }
        
        public bool DeleteStockOrder(System.Guid id) {
            return base.Channel.DeleteStockOrder(id);
        }
        
        public bool DeleteStockOrderDirectory(System.Guid id) {
            return base.Channel.DeleteStockOrderDirectory(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockOrder LoadStockOrder(System.Guid id) {
            return base.Channel.LoadStockOrder(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockOrder SaveStockOrder(Dornebex.Noah.Portable.NoahWebService.StockOrder stockOrder) {
            return base.Channel.SaveStockOrder(stockOrder);
        }
        
        public System.Guid[] ListStockOrders(out int totalItems, Dornebex.Noah.Portable.NoahWebService.StockOrderState[] states, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListStockOrders(out totalItems, states, requestPage);
        }
        
        public System.Guid[] ListStockOrderRequests(System.Guid idStockOrder) {
            return base.Channel.ListStockOrderRequests(idStockOrder);
        }
        
        public bool DeleteStockRequest(System.Guid id) {
            return base.Channel.DeleteStockRequest(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockRequest LoadStockRequest(System.Guid id) {
            return base.Channel.LoadStockRequest(id);
        }
        
        public bool SaveStockRequest(Dornebex.Noah.Portable.NoahWebService.StockRequest stockRequest) {
            return base.Channel.SaveStockRequest(stockRequest);
        }
        
        public System.Guid[] ListStockRequests(out int totalItems, Dornebex.Noah.Portable.NoahWebService.StockRequestState[] states, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListStockRequests(out totalItems, states, requestPage);
        }

        public System.Guid CreateStockItemRootDirectory(System.Guid idStockItem) {
            return base.Channel.CreateStockItemRootDirectory(idStockItem);
        }
        
        public bool DeleteStockItem(System.Guid id) {
            return base.Channel.DeleteStockItem(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockItem LoadStockItem(System.Guid id) {
            return base.Channel.LoadStockItem(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockItemInfo LoadStockItemInfo(System.Guid id) {
            return base.Channel.LoadStockItemInfo(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockItem SaveStockItem(Dornebex.Noah.Portable.NoahWebService.StockItem stockItem) {
            return base.Channel.SaveStockItem(stockItem);
        }
        
        public System.Guid[] ListStockItems(out int totalItems, System.Guid[] idCategories, System.Guid[] idProviders, string filter, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListStockItems(out totalItems, idCategories, idProviders, filter, requestPage);
        }
        
        public bool DeleteStockCategory(System.Guid id) {
            return base.Channel.DeleteStockCategory(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.StockCategory LoadStockCategory(System.Guid id) {
            return base.Channel.LoadStockCategory(id);
        }
        
        public bool SaveStockCategory(Dornebex.Noah.Portable.NoahWebService.StockCategory stockCategory) {
            return base.Channel.SaveStockCategory(stockCategory);
        }
        
        public System.Guid[] ListStockCategories() {
            return base.Channel.ListStockCategories();
        }
        
        public bool DeleteResearchPhaseSectorPlant(System.Guid id) {
            return base.Channel.DeleteResearchPhaseSectorPlant(id);
        }
        
        public System.Guid[] ListResearchPhaseSectorPlants(System.Nullable<System.Guid> idReseachPhase, System.Nullable<System.Guid> idResearchPhaseSector) {
            return base.Channel.ListResearchPhaseSectorPlants(idReseachPhase, idResearchPhaseSector);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPhaseSectorPlant LoadResearchPhaseSectorPlant(System.Guid id) {
            return base.Channel.LoadResearchPhaseSectorPlant(id);
        }
        
        public bool SaveResearchPhaseSectorPlant(Dornebex.Noah.Portable.NoahWebService.ResearchPhaseSectorPlant data) {
            return base.Channel.SaveResearchPhaseSectorPlant(data);
        }
        
        public bool DeleteResearchPhaseSector(System.Guid id) {
            return base.Channel.DeleteResearchPhaseSector(id);
        }
        
        public System.Guid[] ListResearchPhaseSectors(System.Guid idResearchPhase) {
            return base.Channel.ListResearchPhaseSectors(idResearchPhase);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ResearchPhaseSector LoadResearchPhaseSector(System.Guid id) {
            return base.Channel.LoadResearchPhaseSector(id);
        }
        
        public bool SaveResearchPhaseSector(Dornebex.Noah.Portable.NoahWebService.ResearchPhaseSector data) {
            return base.Channel.SaveResearchPhaseSector(data);
        }
        
        public System.Guid CreateInventoryTaskRootDirectory(System.Guid idInventoryTask) {
            return base.Channel.CreateInventoryTaskRootDirectory(idInventoryTask);
        }
        
        public bool DeleteInventoryTaskPackage(System.Guid id) {
            return base.Channel.DeleteInventoryTaskPackage(id);
        }

        public System.Guid[] ListInventoryTasks(out int totalItems, Dornebex.Noah.Portable.NoahWebService.InventoryTaskState[] states, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListInventoryTasks(out totalItems, states, requestPage);
        }
        
        public System.Guid[] ListInventoryTaskPackages(System.Guid idInventoryTask) {
            return base.Channel.ListInventoryTaskPackages(idInventoryTask);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InventoryTask LoadInventoryTaskByCode(string code) {
            return base.Channel.LoadInventoryTaskByCode(code);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InventoryTask LoadInventoryTask(System.Guid id) {
            return base.Channel.LoadInventoryTask(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InventoryTaskInfo LoadInventoryTaskInfo(System.Guid id) {
            return base.Channel.LoadInventoryTaskInfo(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.InventoryTaskPackage LoadInventoryTaskPackage(System.Guid id) {
            return base.Channel.LoadInventoryTaskPackage(id);
        }
        
        public bool SaveInventoryTaskFull(out string code, Dornebex.Noah.Portable.NoahWebService.InventoryTask inventoryTask, Dornebex.Noah.Portable.NoahWebService.InventoryTaskPackage[] packages, System.Nullable<System.Guid> cancelSignal) {
            return base.Channel.SaveInventoryTaskFull(out code, inventoryTask, packages, cancelSignal);
        }
        
        public bool SaveInventoryTask(out string code, Dornebex.Noah.Portable.NoahWebService.InventoryTask inventoryTask) {
            return base.Channel.SaveInventoryTask(out code, inventoryTask);
        }
        
        public bool SaveInventoryTaskPackage(Dornebex.Noah.Portable.NoahWebService.InventoryTaskPackage inventoryTaskPackage) {
            return base.Channel.SaveInventoryTaskPackage(inventoryTaskPackage);
        }
        
        public bool ShowEntryListStatistics() {
            return base.Channel.ShowEntryListStatistics();
        }
        
        public bool ShowProductionListStatistics() {
            return base.Channel.ShowProductionListStatistics();
        }
        
        public bool ShowProductionOrderListStatistics() {
            return base.Channel.ShowProductionOrderListStatistics();
        }
        
        public bool ShowAccessionStatistics() {
            return base.Channel.ShowAccessionStatistics();
        }
        
        public bool ShowAccessionListStatistics() {
            return base.Channel.ShowAccessionListStatistics();
        }
        
        public bool ShowResearchStatistics() {
            return base.Channel.ShowResearchStatistics();
        }
        
        public bool ShowCustomerStatistics() {
            return base.Channel.ShowCustomerStatistics();
        }
        
        public Dornebex.Noah.Portable.NoahWebService.LogLine.LogCallStats[] ListSessionCallsStats(System.DateTime from, System.DateTime to, string session) {
            return base.Channel.ListSessionCallsStats(from, to, session);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.LogLine[] ListUserLog(System.DateTime from, System.DateTime to, string filter, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListUserLog(from, to, filter, requestPage);
        }
        
        public string ListChangesTracking(out int totalItems, Dornebex.Noah.Portable.NoahWebService.ChangesTrackingScope scope, System.Guid idObject, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListChangesTracking(out totalItems, scope, idObject, requestPage);
        }
        
        public bool SaveIcons(Dornebex.Noah.Portable.NoahWebService.SaveUserIconsTable table, System.Guid id, Dornebex.Noah.Portable.NoahWebService.UserIcon[] icons) {
            return base.Channel.SaveIcons(table, id, icons);
        }
        
        public bool CheckForbiddenCross(out System.Nullable<Dornebex.Noah.Portable.NoahWebService.ForbiddenCrossType> type, out System.Guid[] idsForbiddenCrosses, out System.Guid[] idsRequiredCrosses, System.Guid idAccessionFemale, System.Guid idAccessionMale, System.Nullable<System.Guid> idResearch) {
            return base.Channel.CheckForbiddenCross(out type, out idsForbiddenCrosses, out idsRequiredCrosses, idAccessionFemale, idAccessionMale, idResearch);
        }
        
        public bool DeleteForbiddenCross(System.Guid id) {
            return base.Channel.DeleteForbiddenCross(id);
        }
        
        public System.Guid[] ListForbiddenCrosses(System.Nullable<System.Guid> idResearch, Dornebex.Noah.Portable.NoahWebService.ForbiddenCrossType[] types) {
            return base.Channel.ListForbiddenCrosses(idResearch, types);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.ForbiddenCross LoadForbiddenCross(System.Guid id) {
            return base.Channel.LoadForbiddenCross(id);
        }
        
        public bool SaveForbiddenCross(Dornebex.Noah.Portable.NoahWebService.ForbiddenCross forbiddenCross) {
            return base.Channel.SaveForbiddenCross(forbiddenCross);
        }
        
        public bool DeleteRoleDataGroup(System.Guid id) {
            return base.Channel.DeleteRoleDataGroup(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.RoleDataGroup[] ListRoleDataGroupsLoaded(System.Guid idRole, System.Guid idSpecies) {
            return base.Channel.ListRoleDataGroupsLoaded(idRole, idSpecies);
        }
        
        public bool SaveRoleDataGroups(Dornebex.Noah.Portable.NoahWebService.RoleDataGroup[] data) {
            return base.Channel.SaveRoleDataGroups(data);
        }
        
        public string[] ListGerminationTasksCodeStartsWith(out int total, string startsWith, int limit) {
            return base.Channel.ListGerminationTasksCodeStartsWith(out total, startsWith, limit);
        }
        
        public System.Guid[] ListGerminationTasks(out int totalItems, Dornebex.Noah.Portable.NoahWebService.GerminationTaskState[] states, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListGerminationTasks(out totalItems, states, requestPage);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.GerminationTask LoadGerminationTaskByCode(string code) {
            return base.Channel.LoadGerminationTaskByCode(code);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.GerminationTask LoadGerminationTask(System.Guid id) {
            return base.Channel.LoadGerminationTask(id);
        }
        
        public bool SaveGerminationTask(out string code, Dornebex.Noah.Portable.NoahWebService.GerminationTask germinationTask) {
            return base.Channel.SaveGerminationTask(out code, germinationTask);
        }
        
        public bool DeleteVirtualAccession(System.Guid id) {
            return base.Channel.DeleteVirtualAccession(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.VirtualAccession LoadVirtualAccession(System.Guid id) {
            return base.Channel.LoadVirtualAccession(id);
        }
        
        public bool SaveVirtualAccession(Dornebex.Noah.Portable.NoahWebService.VirtualAccession virtualAccession) {
            return base.Channel.SaveVirtualAccession(virtualAccession);
        }
        
        public System.Guid[] ListVirtualAccession(out int totalItems, Dornebex.Noah.Portable.NoahWebService.RequestPage requestPage) {
            return base.Channel.ListVirtualAccession(out totalItems, requestPage);
        }
        
        public bool DeleteVirtualAccessionsPrinting(System.Guid id) {
            return base.Channel.DeleteVirtualAccessionsPrinting(id);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.VirtualAccessionsPrinting LoadVirtualAccessionsPrinting(System.Guid id) {
            return base.Channel.LoadVirtualAccessionsPrinting(id);
        }
        
        public bool SaveVirtualAccessionsPrinting(Dornebex.Noah.Portable.NoahWebService.VirtualAccessionsPrinting virtualAccessionsPrinting) {
            return base.Channel.SaveVirtualAccessionsPrinting(virtualAccessionsPrinting);
        }
        
        public System.Guid[] ListVirtualAccessionsPrintings(System.Guid idVirtualAccession) {
            return base.Channel.ListVirtualAccessionsPrintings(idVirtualAccession);
        }
        
        public bool DeleteGermination(System.Guid id) {
            return base.Channel.DeleteGermination(id);
        }
        
        public bool DeleteGerminationItem(System.Guid id) {
            return base.Channel.DeleteGerminationItem(id);
        }
        
        public bool DeleteGerminationItemExtraction(System.Guid id) {
            return base.Channel.DeleteGerminationItemExtraction(id);
        }
        
        public System.Guid[] ListGerminationItems(System.Guid idGermination, bool onlyMostRecent) {
            return base.Channel.ListGerminationItems(idGermination, onlyMostRecent);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.GerminationItemExtraction[] ListGerminationItemExtractions(System.Guid idGermination) {
            return base.Channel.ListGerminationItemExtractions(idGermination);
        }
        
        public Dornebex.Noah.Portable.NoahWebService.Germination LoadGermination(System.Guid id) {
            return base.Channel.LoadGermination(id);
        }
    }
}
