/*
 * Links survey responses to class groups (Turma) by storing TurmaAvaliacaoPesquisaResposta
 * records, and reads those links back. Both registration paths start at the course evaluation
 * whose Id equals the response's Contexto id, then walk through its Curso and Aulas to their
 * Turmas. Identified responses keep the groups where the respondent is an approved student, while
 * anonymous responses keep the groups whose ids the caller supplies. Each kept group gets one new
 * link record.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.lms.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Entidades;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoTurmaAvaliacaoPesquisaResposta : IServicoTurmaAvaliacaoPesquisaResposta
    {
        private readonly IRepositorioTurmaAvaliacaoPesquisaResposta _repositorioTurmaAvaliacaoPesquisaResposta;
        private readonly IRepositorioAluno _repositorioAluno;
        private readonly IRepositorioCursoAvaliacaoPesquisa _repositorioCursoAvaliacaoPesquisa;

        public ServicoTurmaAvaliacaoPesquisaResposta(IRepositorioTurmaAvaliacaoPesquisaResposta repositorioTurmaAvaliacaoPesquisaResposta,
            IRepositorioAluno repositorioAluno,
            IRepositorioCursoAvaliacaoPesquisa repositorioCursoAvaliacaoPesquisa)
        {
            _repositorioTurmaAvaliacaoPesquisaResposta = repositorioTurmaAvaliacaoPesquisaResposta;
            _repositorioAluno = repositorioAluno;
            _repositorioCursoAvaliacaoPesquisa = repositorioCursoAvaliacaoPesquisa;
        }

        public void RegistrarRespostaParaTurmasDoCurso(IAvaliacaoPesquisaResposta resposta)
        {
            // The respondent is looked up by person id so that it can be compared against each
            // group's approved students.
            var aluno = _repositorioAluno.ObterPorIdPessoa(resposta.Usuario.Id);
            
            // If no evaluation's Id matches the response's Contexto id, this yields no courses,
            // and nothing is stored.
            var cursos = _repositorioCursoAvaliacaoPesquisa.ObterTodosLazy().Where(x => x.Id == resposta.Contexto.Id).Select(x => x.Curso);
            // Pairs each lesson with its course; only the lesson is read further on.
            var aulas = cursos.SelectMany(x => x.Aulas, (curso, aula) => new
            {
               curso,
               aula
            });

            // A group qualifies only when the looked-up student is in its AlunosAprovados.
            var turmasAluno = aulas.SelectMany(x => x.aula.Turmas.Where(y => y.AlunosAprovados.Contains(aluno)));

            // ToList runs the deferred query in full before the first Adicionar call, so the
            // repository is not written while the query is still being enumerated.
            foreach (var turmaAlvo in turmasAluno.ToList())
            {
                var turmaAvaliacaoPesquisaResposta = new TurmaAvaliacaoPesquisaResposta()
                {
                    Turma = turmaAlvo,
                    Resposta = resposta
                };

                _repositorioTurmaAvaliacaoPesquisaResposta.Adicionar(turmaAvaliacaoPesquisaResposta);
            }
        }

        /// <summary>
        /// The caller supplies the groups, because there is no respondent to match. Ids outside the
        /// course's lessons are ignored. For example, with idsTurmas [3, 7] where only group 3
        /// hangs off one of the course's Aulas, one link is stored, for group 3. An empty list
        /// stores nothing.
        /// </summary>
        public void RegistrarRespostaAnonimaParaTurmasDoCurso(IAvaliacaoPesquisaResposta resposta,
            List<int> idsTurmas)
        {
            var cursos = _repositorioCursoAvaliacaoPesquisa.ObterTodosLazy().Where(x => x.Id == resposta.Contexto.Id).Select(x => x.Curso);
            var aulas = cursos.SelectMany(x => x.Aulas, (curso, aula) => new
            {
                curso,
                aula
            });

            var turmasAluno = aulas.SelectMany(x => x.aula.Turmas.Where(y => idsTurmas.Contains(y.Id)));

            foreach (var turmaAlvo in turmasAluno.ToList())
            {
                var turmaAvaliacaoPesquisaResposta = new TurmaAvaliacaoPesquisaResposta()
                {
                    Turma = turmaAlvo,
                    Resposta = resposta
                };

                _repositorioTurmaAvaliacaoPesquisaResposta.Adicionar(turmaAvaliacaoPesquisaResposta);
            }
        }

        public IEnumerable<IAvaliacaoPesquisaResposta> ObterRespostasPorTurma(int idTurma)
        {
            // Projects each link for the group onto its response, using the lazy repository query.
            return _repositorioTurmaAvaliacaoPesquisaResposta.ObterTodosOndeLazy(x => x.Turma.Id == idTurma).Select(x => x.Resposta);
        }

        /// <summary>
        /// Returns the link entities themselves, which can then be passed to Remover.
        /// </summary>
        public IEnumerable<TurmaAvaliacaoPesquisaResposta> ObterTodosPorIdResposta(int idResposta)
        {
            return _repositorioTurmaAvaliacaoPesquisaResposta.ObterTodosOnde(x => x.Resposta.Id == idResposta);
        }

        public void Remover(TurmaAvaliacaoPesquisaResposta turmaAvaliacaoPesquisaResposta)
        {
            _repositorioTurmaAvaliacaoPesquisaResposta.Remover(turmaAvaliacaoPesquisaResposta);
        }

        public IEnumerable<int> ObterTodosOsIdsRespostaPeloIdTurma(int idTurma)
        {
            // Returns only the response ids for the group, through a separate repository query
            // instead of the entity projection used by ObterRespostasPorTurma.
            return _repositorioTurmaAvaliacaoPesquisaResposta.ObterTodosOsIdsRespostaPeloIdTurmaDapper(idTurma);
        }
    }
}
